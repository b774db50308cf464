/*
 * Tests the daily 30-minute (1800 s) stimulation budget, the event that pausing sends, and the
 * safeguard that ramps down a stimulation once no budget is left. Each test drives one shared,
 * logged-in app against the app's mock headset. A test connects the headset and waits for the user
 * to be detected, then starts a session and disconnects in a finally block, so the next test finds
 * no link open.
 */
using System.Globalization;
using System.Reactive.Linq;
using Flow.Maui.Headset;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>The day's 30-minute budget, its events and its safeguard, on the app's MockHeadset.</summary>
public class StimulationRulesTests
{
    /// <summary>
    /// xUnit builds a new instance per test; LoggedIn reuses the user already logged in if MainPage
    /// shows with no alert open.
    /// </summary>
    readonly AppManager app = TestApp.LoggedIn();

    UserSettings Settings => app.UserManager.CurrentUserSettings;

    [Fact]
    public void OnlyTodaysStimulationCountsAgainstTheBudget_AndAClinicSessionRestoresIt()
    {
        // 600 s already spent today leaves 1800 - 600 = 1200 s.
        Settings.StimulatedSecondsToday = 600;
        Settings.LastStimulationDateTime = DateTimeOffset.Now;
        app.InitNewStimulationSession();
        Assert.Equal(1200, app.CurrentStimulationSession!.SecondsLeft, 1);

        app.CurrentStimulationSession.IsInClinicSession = true;
        Assert.Equal(1800, app.CurrentStimulationSession.SecondsLeft, 1);

        // A last stimulation dated yesterday makes the 600 s count as another day's, so the full
        // 1800 s comes back.
        Settings.LastStimulationDateTime = DateTimeOffset.Now.AddDays(-1);
        app.InitNewStimulationSession();
        Assert.Equal(1800, app.CurrentStimulationSession!.SecondsLeft, 1);
    }

    [Fact]
    public async Task PausingEndsTheStretch_ChargesItToTheBudget_AndSendsItsEvent()
    {
        Settings.StimulatedSecondsToday = 0;
        // Reads the user's running total from the server's profile, in whole seconds.
        int StimulatedTime() => (int)TestApp.Api(HttpMethod.Get, "profile/", TestApp.User)["stimulated_time"]!;
        int before = StimulatedTime();
        await ConnectWithUserDetected();
        app.InitNewStimulationSession();
        var session = app.CurrentStimulationSession!;
        try
        {
            await session.Start();
            await TestApp.WaitUntil(() => session.State == StimulationSessionState.RampingUp);
            await Task.Delay(2000);
            await session.PauseStimulation(StimulationSessionPausedSource.StimulationButton);

            // The mock headset ramps down for 15 s.
            await TestApp.WaitUntil(() => session.State == StimulationSessionState.Paused, 25);
            // About two seconds of stimulation are charged, between 1.5 and 4 s, so the 15 s
            // ramp-down is not.
            Assert.InRange(session.SecondsLeft, 1800 - 4, 1800 - 1.5);
            Assert.Equal(StimulationSessionPausedSource.StimulationButton, session.StimulationPausingSource);

            // The stimulation event reached the server (it sums whole seconds), as the user's own.
            await TestApp.WaitUntil(() => StimulatedTime() > before);
            Assert.InRange(StimulatedTime() - before, 1, 4);
            // Builds an event here only to check its type, owner and UTC timestamp.
            var made = app.StimulationEventsManager.CreateStimulationEvent(2);
            Assert.Equal(EventModel.EventTypes.STIMULATION, made.type);
            Assert.Equal(app.UserManager.CurrentUser.Id, made.user);
            Assert.Equal(DateTimeKind.Utc, DateTime.Parse(made.date_logged, null, DateTimeStyles.RoundtripKind).Kind);
            // After the event was sent, no backup of it is left in the settings.
            Assert.Null(Settings.CurrentStimulationEventBackup);
        }
        finally
        {
            await app.Headset.Disconnect();
        }
    }

    [Fact]
    public async Task TheSafeguardRampsDownAStimulationPastTheBudget_WhenTheTimerDoesNot()
    {
        // 1810 s already spent today is past the 1800 s budget, so no time is left.
        Settings.StimulatedSecondsToday = 1810;
        Settings.LastStimulationDateTime = DateTimeOffset.Now;
        await ConnectWithUserDetected();
        app.InitNewStimulationSession();
        var session = app.CurrentStimulationSession!;
        try
        {
            await session.Start();
            await TestApp.WaitUntil(() => session.State == StimulationSessionState.RampingUp);
            // With the timer stopped, only the safeguard can still end the stimulation.
            session.StimulationTimer.Stop();

            await TestApp.WaitUntil(() => app.Headset.IsRampingDown, 5);
            // A Timer source would mean the timer, not the safeguard, stopped it.
            Assert.NotEqual(StimulationSessionPausedSource.Timer, session.StimulationPausingSource);

            // The ramp-down starts a read of the headset button; a disconnection during that read
            // would end it with an exception nothing catches.
            await Task.Delay(1000);
        }
        finally
        {
            await app.Headset.Disconnect();
        }
    }

    async Task ConnectWithUserDetected()
    {
        BaseHeadset headset = app.Headset;
        // Connect is skipped when an earlier test left the headset connected.
        if (!headset.IsConnected)
            Assert.True(await headset.Connect(new BasePeripheral { Id = "ABC" }));
        await headset.StartWaitingForElectrodes();
        await TestApp.WaitUntil(() => headset.StimulationStatus == HeadsetStimulationStatus.UserDetected);
    }
}
