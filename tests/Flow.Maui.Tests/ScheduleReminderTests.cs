/*
 * Checks reminder scheduling and the background stimulation notification against the app from
 * TestApp.Start. The notification center is cast to NotificationService so tests can read pending
 * requests by id, simulate action taps and cancel requests.
 */
using System.Reflection;
using System.Text;
using Flow.Maui.Api.V2;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Plugin.LocalNotification;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>Reminders of the schedule and the background stimulation notification.</summary>
public class ScheduleReminderTests
{
    /// <summary>
    /// xUnit creates a new test class instance for each test, so each test runs this initializer.
    /// </summary>
    readonly AppManager app = TestApp.Start();

    NotificationService Center => (NotificationService)LocalNotificationCenter.Current;

    [Fact]
    public async Task AnUpdatedScheduleRemindsOnlyOfOpenItemsThatAskForIt()
    {
        var due = new ScheduleItemModel { id = "rem1", Remind = true, Title = "Stimulate", DateScheduled = DateTimeOffset.Now.AddDays(1) };
        var completed = new ScheduleItemModel { id = "rem2", Remind = true, Completed = true, DateScheduled = DateTimeOffset.Now.AddDays(1) };
        var silent = new ScheduleItemModel { id = "rem3", Remind = false, DateScheduled = DateTimeOffset.Now.AddDays(1) };

        // The handler of ScheduleManager.ScheduleUpdated.
        var updateReminders = typeof(App).GetMethod("AttemptUpdateReminders", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // The handler is not public, so it is found by reflection and invoked on the app instance
        // with a schedule of three items. Its Task is awaited so the reminders exist before the
        // checks below.
        await (Task<bool>)updateReminders.Invoke(App.Instance, [new ScheduleResponseModel { ScheduleItems = [due, completed, silent] }])!;

        Assert.True(Center.Requests.TryGetValue(NotificationId(due), out var reminder));
        Assert.Equal("Stimulate", reminder.Title);
        // The reminder time must equal the item's local scheduled time.
        Assert.Equal(due.LocalDateScheduled.DateTime, reminder.Schedule.NotifyTime);
        Assert.False(Center.Requests.ContainsKey(NotificationId(completed)));
        Assert.False(Center.Requests.ContainsKey(NotificationId(silent)));
        Assert.True(app.UserManager.CurrentUserSettings.HasAskedAboutReminderNotifications);
        // The due item's reminder is removed so it does not stay pending for later tests.
        Center.Cancel(NotificationId(due));
    }

    [Fact]
    public async Task TheBackgroundStimulationNotificationsPauseActionPausesStimulation()
    {
        int pauses = 0;
        Action onPause = () => pauses++;
        // Actions are registered before the handler is attached and before the notification is
        // shown.
        app.NotificationManager.RegisterNotificationActions();
        app.NotificationManager.PauseStimulationAction += onPause;
        try
        {
            await app.NotificationManager.ShowBackgroundStimulationNotification();
            // The background notification has id 1 (as the check after cancelling shows), and
            // action 1 is expected to raise the pause event.
            Assert.True(Center.TapAction(1, 1));
            Assert.True(pauses > 0);

            app.NotificationManager.CancelBackgroundStimulationNotification();
            Assert.False(Center.Requests.ContainsKey(1));
        }
        finally
        {
            // Detached in finally so the counting handler does not stay on the manager when an
            // assert fails.
            app.NotificationManager.PauseStimulationAction -= onPause;
        }
    }

    /// <summary>
    /// Builds the notification id from the first four ASCII bytes of the item id, in the machine's
    /// byte order. Characters after the fourth are ignored, and an id shorter than four characters
    /// makes BitConverter throw.
    /// </summary>
    static int NotificationId(ScheduleItemModel item) => BitConverter.ToInt32(Encoding.ASCII.GetBytes(item.id!), 0);
}
