/*
 * Checks the rules around a stimulation by combining full screen flows through PhoneHost with
 * direct calls into app objects such as the headset connection helper, the firmware page and the
 * event manager. It uses the helpers of both job test classes through static imports. Server state
 * is read back through TestApp.Api, and the local event log is read through Akavache, to confirm
 * what was sent and what was kept.
 */
using System.Net.Http.Headers;
using System.Reactive.Linq;
using Akavache;
using Flow.Maui.Headset;
using Flow.Maui.Host;
using Flow.Maui.Models;
using Flow.Maui.Pages;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.FirstStimulationCheckIn;
using Flow.Maui.SubPages.Stimulation;
using Flow.Maui.Views;
using Newtonsoft.Json.Linq;
using Xunit;
using static Flow.Maui.Tests.Jobs.QuestionnaireJobTests;
using static Flow.Maui.Tests.Jobs.StimulationJobTests;

namespace Flow.Maui.Tests;

/// <summary>
/// The rules around a stimulation: which way the stimulation button leads, the licence gate at
/// connection, what the pages after a stimulation send, refused firmware, the debug firmware page
/// and whose events are sent.
/// </summary>
public class StimulationFlowTests
{
    [Fact]
    public void TheStimulationButtonFollowsTheSchedule_ShortWizardAfterThreeFullDays_NothingAfterTodaysFullSession()
    {
        var user = TestApp.NewUser();
        Stimulated(user, 3, 3);
        FinishWelcome(user);
        // Declined here, so no invitation comes over the home page later.
        TestApp.Api(HttpMethod.Post, "clinic/patient/", user, new { clinic_id = "1", is_accepted = false });
        TestApp.LogIn(user, declineClinic: false);

        PhoneHost.Tap("StimulationButton");
        Agree("precautions");
        Agree("warnings");
        // The short wizard connects at once (the long one waits on its first step), and
        // stimulation init meets the licence gate.
        TestApp.WaitFor("Activate your headset", 20);
        // Cancelling at the licence page ends this first attempt before the user's state is
        // changed.
        PhoneHost.Tap("Cancel");

        Stimulated(user, 0, 1);
        PhoneHost.Sleep();
        PhoneHost.Resume();
        PhoneHost.Tap("StimulationButton");
        TestApp.WaitFor("Can't stimulate now");
        TestApp.WaitFor("Your next stimulation: Tomorrow");
    }

    [Fact]
    public async Task ConnectAndInit_WithTheLicenceRefused_OpensTheActivationPage_AndAllowsNoStimulation()
    {
        TestApp.LoggedIn();
        HeadsetConnectionHelper? helper = null;

        var allowed = await PhoneHost.OnUi(() =>
        {
            // The helper is created on the UI thread with the main page's own sub page container,
            // which is where the activation page appears.
            helper = new HeadsetConnectionHelper(MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer"));
            return helper.ConnectAndInitHeadset();
        });

        Assert.False(allowed);
        // A refused licence counts as an expected outcome, not as an unexpected error.
        Assert.False(helper!.IsUnexpectedError);
        TestApp.WaitFor("Activate your headset");
        helper.Dispose();
    }

    [Fact]
    public void FinishedStimulation_OffersNoScheduling_WhileTodayAllowsAnotherSession()
    {
        var user = TestApp.LogIn(TestApp.NewUser());

        Present(() => new FinishedStimulationSubPage());
        TestApp.WaitFor("Stimulation finished");
        Assert.DoesNotContain("Schedule your next stimulation", PhoneHost.Screen());
        PhoneHost.Tap("Close");

        // The field is present but holds JSON null, meaning nothing was scheduled.
        Assert.Equal(JTokenType.Null, TestApp.Api(HttpMethod.Get, "next_stimulation/", user)["scheduled_stimulation"]!.Type);
    }

    [Fact]
    public void FinishedStimulation_HoldsTheDateWithinFiveDaysOfTheEarliest_AndAClearedBoxSendsNothing()
    {
        var user = TestApp.NewUser();
        Stimulated(user, 0, 1);
        TestApp.LogIn(user);
        // Casting a JSON null gives a null DateTimeOffset, so this returns null when nothing is
        // scheduled.
        DateTimeOffset? Scheduled() => (DateTimeOffset?)TestApp.Api(HttpMethod.Get, "next_stimulation/", user)["scheduled_stimulation"];

        // The earliest is tomorrow: the latest day offered is five days after it.
        Present(() => new FinishedStimulationSubPage());
        // The earliest day is tomorrow, which is 1 day ahead, and the page allows 5 more days, so
        // a typed date 10 days ahead is held at 6.
        PhoneHost.Type(Field("date "), $"{DateTime.Today.AddDays(10):yyyy-MM-dd}");
        Assert.Contains($"date {DateTime.Today.AddDays(6):yyyy-MM-dd}", PhoneHost.Screen());
        PhoneHost.Tap("Close");
        var scheduled = Scheduled();
        Assert.Equal(DateTime.Today.AddDays(6), scheduled!.Value.LocalDateTime.Date);

        Present(() => new FinishedStimulationSubPage());
        // Tapping the box's text clears it, and closing the page must leave the stored schedule
        // unchanged.
        PhoneHost.Tap(TestApp.WaitFor("Schedule your next stimulation"));
        PhoneHost.Tap("Close");
        Assert.Equal(scheduled, Scheduled());

        // The cleared box is remembered for the next time.
        Present(() => new FinishedStimulationSubPage());
        TestApp.WaitFor("Schedule your next stimulation");
        Assert.Contains("( )", PhoneHost.Screen());
    }

    [Fact]
    public async Task CheckIn_AnUncomfortableRatingIsExplainedFirst_AndStoredOnDone()
    {
        TestApp.LoggedIn();
        int? Rating() => (int?)Stored(TestApp.User!)["features"]!["rate-stimulation"]?["value"]?["rating"];

        Present(() => new FirstStimulationCheckInSubPage());
        PhoneHost.Tap(TestApp.WaitFor("Very uncomfortable"));
        PhoneHost.Tap("Next");
        // A very uncomfortable rating leads to the explanation page first, and that page does not
        // offer the not-uncomfortable choice.
        TestApp.WaitFor("Why was it uncomfortable?");
        Assert.DoesNotContain("Not uncomfortable", PhoneHost.Screen());
        // Nothing is stored until Done is pressed.
        Assert.NotEqual(4, Rating());

        PhoneHost.Tap("Done");
        await TestApp.WaitUntil(() => Rating() == 4);
        // The thank-you page closes itself and the page under it: not over the next test's pages.
        await TestApp.WaitUntil(() => !PhoneHost.Screen().Contains("Your answer helps us support you"));
    }

    [Theory]
    [InlineData(true, "Unexpected error")]
    [InlineData(false, "No connection")]
    public async Task FirmwareUpdate_AZipThatFailsItsChecksumOrCannotBeFetched_IsNotInstalled(bool wrongChecksum, string alert)
    {
        TestApp.LoggedIn();
        var headset = App.AppManager.Headset;
        // Connects only when the headset is not already connected.
        if (!headset.IsConnected)
            Assert.True(await PhoneHost.OnUi(() => headset.Connect(new BasePeripheral { Id = "ABC" })));
        var firmware = (await PhoneHost.OnUi(() => App.AppManager.MainApiClient.GetRecoveryFirmware())).FirmwareUpdate;
        // A changed checksum makes the downloaded zip fail its check, which raises an unexpected
        // error. A changed URL cannot be fetched, which raises the no-connection alert.
        if (wrongChecksum)
            firmware.Checksum++;
        else
            firmware.FirmwareZipUrl += ".missing";

        Present(() => new FirmwareUpdateSubPage(firmware));
        PhoneHost.Tap(TestApp.WaitFor("Update"));
        TestApp.WaitFor(alert);
        PhoneHost.Tap("OK");
        TestApp.WaitFor("Update failed");

        // In both cases the headset must stay out of DFU mode.
        Assert.False(headset.IsInDfuMode);
        if (wrongChecksum)
            Assert.False(File.Exists(Path.Combine(PhoneHost.DataFolder, "cache", "FlowFirmwareUpdate.zip")));
    }

    [Fact]
    public async Task DebugFirmwarePage_ReportsTheRefusedCheck_AndInstallsAZipPickedOnThePhone()
    {
        var user = TestApp.LogIn(StaffUser());
        var firmware = TestApp.Api(HttpMethod.Get, "firmware/recovery/", user)["firmware_update"]!;
        using (var http = new HttpClient())
        {
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", user.Token);
            // The zip is downloaded with the user's token and saved to the phone's Download
            // folder, which is where the file picker below finds it.
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(PhoneHost.DataFolder, "Download")).FullName, "recovery.zip"),
                await http.GetByteArrayAsync((string)firmware["firmware_zip_url"]!));
        }
        OpenDebugMenuFromHome();

        PhoneHost.Tap("Firmware Update");
        // The licence refusal is reported first. After it is dismissed, the page shows that no
        // update is on offer.
        TestApp.WaitFor("No licence is active for this account.");
        PhoneHost.Tap("OK");
        TestApp.WaitFor("No update available");

        PhoneHost.Tap("Select file...");
        PhoneHost.Tap(TestApp.WaitFor("recovery.zip"));
        TestApp.WaitFor("Update succeeded!", 30);
    }

    [Fact]
    public async Task EventSync_SendsOnlyTheUsersOwnEvents_AndKeepsTheOthersUnsent()
    {
        var app = TestApp.LoggedIn();
        var events = app.StimulationEventsManager;
        var mine = events.CreateStimulationEvent(7);
        var others = events.CreateStimulationEvent(9);
        others.user = "someone-else";
        // Both events are written straight into the unsynced log, so the sync has one event from
        // this user and one from another user to process.
        await BlobCache.LocalMachine.InsertObject("event-log-unsynced", new List<EventModel> { mine, others });

        events.SyncEvents();

        await TestApp.WaitUntil(() => Events(TestApp.User!).Any(e => (string?)e["event_id"] == mine.event_id));
        List<EventModel> left = [];
        // Polls at most 50 times, 100 ms apart, until the unsynced log holds one event or fewer.
        for (var tries = 0; tries < 50 && (left = await BlobCache.LocalMachine.GetObject<List<EventModel>>("event-log-unsynced")).Count > 1; tries++)
            await Task.Delay(100);
        // Assert.Single returns the one event left, which must be the other user's event.
        Assert.Equal(others.event_id, Assert.Single(left).event_id);
        Assert.DoesNotContain(Events(TestApp.User!), e => (string?)e["event_id"] == others.event_id);
    }
}
