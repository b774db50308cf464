/*
 * Drives the app end to end through PhoneHost taps, typing and screen text, while TestApp creates
 * accounts, logs in and reads server state through its Api helper. Each test builds a user state
 * with helpers, walks one screen flow, then checks both the screen and what the server or the
 * local notification center now holds. The helpers at the end of the class are also used by
 * StimulationFlowTests through a static import, so changing their texts or steps affects both
 * classes.
 */
using System.Text.RegularExpressions;
using Flow.Maui.Headset;
using Flow.Maui.Host;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.FirstStimulationCheckIn;
using Flow.Maui.SubPages.Stimulation;
using Newtonsoft.Json.Linq;
using Plugin.LocalNotification;
using Xunit;
using static Flow.Maui.Tests.Jobs.QuestionnaireJobTests;

namespace Flow.Maui.Tests.Jobs;

/// <summary>
/// Precautions and warnings, a stimulation on the MockHeadset, the pages
/// after a stimulation, the firmware update and the debug menu. Pages that only a stimulation past
/// the licence gate opens are presented in MainPage's SubPageContainer as the app itself does.
/// </summary>
public class StimulationJobTests
{
    [Fact]
    public void PrecautionsAndWarnings_StoreTheTermsOfUse_ThenPrepareTheHeadset()
    {
        var user = TestApp.NewUser();
        FinishWelcome(user);
        TestApp.LogIn(user);

        // The stimulation button leads first to the precautions and then to the warnings, so they
        // are agreed in that order.
        PhoneHost.Tap("StimulationButton");
        Agree("precautions");
        Agree("warnings");

        TestApp.WaitFor("Prepare headset");
        // The flag is read from the server after the headset page shows, so the check covers what
        // was stored and not only what the screen shows.
        Assert.True((bool)TestApp.Api(HttpMethod.Get, "user/", user)["terms_of_use_approved"]!);
    }

    [Fact]
    public async Task DebugStimulation_RampsUpPausesAndStops_AndItsEventReachesTheServer()
    {
        var user = TestApp.LogIn(StaffUser());
        OpenDebugMenuFromHome();
        PhoneHost.Tap("Stimulate");
        // WaitFor returns the matched item, which Tap accepts; the row for the mock peripheral
        // with id ABC is found by its text prefix.
        PhoneHost.Tap(TestApp.WaitFor("ABC (rssi"));
        TestApp.WaitFor("UserDetected");

        PhoneHost.Tap("Start");
        TestApp.WaitFor("RampUp");
        // Running for two seconds before pausing is what lets the server check below expect a
        // stimulated_time of at least 2.
        PhoneHost.Wait(2);
        PhoneHost.Tap("Pause");
        TestApp.WaitFor("RampDown");
        // Leaving the page ends the session; the headset is expected to be disconnected
        // afterwards.
        PhoneHost.Back();

        // The event reaches the server after the page is left, so the profile is polled instead of
        // read once.
        await TestApp.WaitUntil(() => (double)TestApp.Api(HttpMethod.Get, "profile/", user)["stimulated_time"]! >= 2);
        Assert.False(App.AppManager.Headset.IsConnected);
    }

    [Fact]
    public void AfterAFullStimulation_TheNextOneIsScheduledWithAReminder()
    {
        var user = TestApp.NewUser();
        Stimulated(user, 0, 1);
        TestApp.LogIn(user);

        Present(() => new FinishedStimulationSubPage());
        TestApp.WaitFor("Schedule your next stimulation");
        // Checked boxes appear in the screen text as (x), so the scheduling box starts out ticked.
        Assert.Contains("(x)", PhoneHost.Screen());
        PhoneHost.Type(Field("time "), "08:15");
        // The page shows its chosen day as "date <value>"; only the date is parsed, so the result
        // is that day at midnight.
        var day = DateTime.Parse(Regex.Match(PhoneHost.Screen(), @"date (\S+)").Groups[1].Value);
        PhoneHost.Tap("Close");

        // Adding 8 hours and 15 minutes to that midnight gives the same moment that was typed as
        // 08:15.
        var chosen = day.AddHours(8).AddMinutes(15);
        var scheduled = (DateTimeOffset)TestApp.Api(HttpMethod.Get, "next_stimulation/", user)["scheduled_stimulation"]!;
        // The server returns an offset time, so its local clock time is compared.
        Assert.Equal(chosen, scheduled.LocalDateTime);
        Assert.Contains(((NotificationService)LocalNotificationCenter.Current).Requests.Values,
            r => r.Title == "Time to stimulate" && r.Schedule.NotifyTime == chosen);
    }

    [Fact]
    public async Task TheFirstStimulationsRatingIsStored()
    {
        var user = TestApp.LogIn(TestApp.NewUser());

        Present(() => new FirstStimulationCheckInSubPage());
        PhoneHost.Tap(TestApp.WaitFor("A little uncomfortable"));
        PhoneHost.Tap("Next");

        // Each step of the path is null-conditional, so a rating that has not been stored yet
        // gives null and keeps the poll going instead of throwing.
        await TestApp.WaitUntil(() => (int?)Stored(user)["features"]!["rate-stimulation"]?["value"]?["rating"] == 2);
        // The thank-you page closes itself and the page under it: not over the next test's pages.
        await TestApp.WaitUntil(() => !PhoneHost.Screen().Contains("Your answer helps us support you"));
    }

    [Fact]
    public async Task TheRecoveryFirmwareIsDownloadedCheckedAndInstalled_AndItsEventSent()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        var headset = App.AppManager.Headset;
        // Connecting runs on the UI thread and must succeed, because the update page needs a
        // connected headset.
        Assert.True(await PhoneHost.OnUi(() => headset.Connect(new BasePeripheral { Id = "ABC" })));
        var firmware = (await PhoneHost.OnUi(() => App.AppManager.MainApiClient.GetRecoveryFirmware())).FirmwareUpdate;

        Present(() => new FirmwareUpdateSubPage(firmware));
        PhoneHost.Tap(TestApp.WaitFor("Update"));
        // The second argument gives the download, check and install a longer wait than the other
        // steps.
        TestApp.WaitFor("Update complete", 30);

        // The downloaded zip stays in the app's cache folder after a successful update.
        Assert.True(File.Exists(Path.Combine(PhoneHost.DataFolder, "cache", "FlowFirmwareUpdate.zip")));
        // The event must carry the installed firmware's version as its target revision.
        await TestApp.WaitUntil(() => Events(user).Any(e => (string?)e["type"] == "device-firmware-updated"
            && (string?)e["data"]!["toRevision"] == firmware.Version));
    }

    [Fact]
    public void TheDebugMenuOpensEachDebugPage()
    {
        // After a restart nobody is logged in, so the debug menu is opened from the welcome text
        // and not from the home page.
        TestApp.Restart();
        for (var i = 0; i < 5; i++)
            PhoneHost.Tap("Treat depression at home");
        // The screen text names the current page after "==", which is how the debug menu is
        // recognized.
        TestApp.WaitFor("== DebugMenuPage");

        PhoneHost.Tap("Camera");
        TestApp.WaitFor("Allow the app to access the camera.");
        PhoneHost.Back();
        PhoneHost.Tap("Stimulate");
        TestApp.WaitFor("ABC (rssi");
        PhoneHost.Back();
        PhoneHost.Tap("Local Notifications");
        PhoneHost.Tap(TestApp.WaitFor("Create Notification"));
        Assert.Contains(((NotificationService)LocalNotificationCenter.Current).Requests.Values, r => r.Title == "Debug notification");
        PhoneHost.Back();
        PhoneHost.Tap("Video Player");
        PhoneHost.Tap(TestApp.WaitFor("clean.mp4"));
        // The video page shows the embedded source path of the picked file.
        TestApp.WaitFor("video embed://Videos/clean.mp4");
        PhoneHost.Back();

        // Nobody is logged in: the firmware page is for staff only.
        PhoneHost.Tap("Firmware Update");
        TestApp.WaitFor("You have to be logged in with an @calrelia or @examplestaff email address");
    }

    /// <summary>A new account at a staff domain, made as TestApp.NewUser makes its accounts.</summary>
    internal static TestUser StaffUser()
    {
        // The N format gives 32 hex digits, and the slice keeps 11 characters, which is "qa-" plus
        // 8 of them, before the staff domain is added.
        var email = $"qa-{Guid.NewGuid():N}"[..11] + "@examplestaff.com";
        TestApp.Api(HttpMethod.Post, "register/", null, new { email, password = TestApp.Password, lang = "en" });
        // The mailed confirmation link is opened before logging in, and only then is a token
        // requested from auth.
        TestApp.Open(TestApp.MailedLink(email, "confirm_email"));
        var user = new TestUser(email, TestApp.Password, (string)TestApp.Api(HttpMethod.Post, "auth/", null, new { username = email, password = TestApp.Password })["token"]!);
        // Privacy agreement is posted directly, so the account does not have to go through that
        // step in the app.
        TestApp.Api(HttpMethod.Post, "agreements/", user, new { privacy = true });
        return user;
    }

    /// <summary>The staff's way to the debug menu when logged in: the home page's copyright, five taps.</summary>
    internal static void OpenDebugMenuFromHome()
    {
        for (var i = 0; i < 5; i++)
            PhoneHost.Tap(TestApp.WaitFor("© "));
        TestApp.WaitFor("== DebugMenuPage");
    }

    internal static void Agree(string what)
    {
        // Ticks the statement whose text names the document, then confirms it on the same page.
        PhoneHost.Tap(TestApp.WaitFor($"I have read and understood the {what}."));
        PhoneHost.Tap("I understand");
    }

    /// <summary>The number of the first item on the screen whose text starts with <paramref name="prefix"/>.</summary>
    internal static string Field(string prefix) => Regex.Match(PhoneHost.Screen(), $@"\[(\d+)\] {Regex.Escape(prefix)}").Groups[1].Value;

    /// <summary>
    /// Reads the events list from the same stored server data that the rating checks use.
    /// </summary>
    internal static IEnumerable<JToken> Events(TestUser user) => Stored(user)["events"]!;
}
