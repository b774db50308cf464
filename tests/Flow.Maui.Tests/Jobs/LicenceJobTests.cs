/*
 * Tests for licences, the stimulation schedule, the headset account, clinic connections and the
 * clinician tab, run by tapping and typing against the server. The tests pass only if the server
 * refuses every licence code, member request and stimulation. Pages that can't be reached without
 * a licence are shown through Present on the main page's sub page container, and Settle then lets
 * them finish appearing. Results are checked through the screen text and the API, and through the
 * server's log file where neither shows them.
 */
using System.Text;
using Flow.Maui.Api;
using Flow.Maui.Host;
using Flow.Maui.Managers;
using Flow.Maui.Pages;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.Licensing;
using Flow.Maui.SubPages.Support;
using Flow.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Xunit;

namespace Flow.Maui.Tests.Jobs;

/// <summary>
/// Licence, schedule, headset account and clinics on the app in the phone stand-in, against the backend
/// replacement, which refuses every licence code, member request and stimulation. Pages that only a
/// licence or a subscription would open are presented the way the app does.
/// </summary>
public class LicenceJobTests
{
    /// <summary>
    /// Registered on first use and reused after that. Clinician goes on even when registering
    /// fails.
    /// </summary>
    const string ClinicianEmail = "clinician@riverside-clinic.example";

    static SubPageContainer Container => MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer");

    /// <summary>
    /// Reads the container's current page on the UI thread.
    /// </summary>
    static BaseSubPage Current => PhoneHost.OnUi(() => Container.CurrentSubPage);

    static void Present(Func<SubPageContainer, Task> present)
    {
        // The presenting call runs on the UI thread. Settle is what waits for the page before the
        // test reads the screen.
        PhoneHost.OnUi(() => present(Container));
        PhoneHost.Settle();
    }

    static void Present(BaseSubPage page) => Present(container => container.PresentSubPage(page, SubPageTransition.SlideHorizontal));

    static string ServerLog()
    {
        // FileShare.ReadWrite lets the file open while the server still holds it for writing.
        // FLOW_SERVER_LOG must be set.
        using var reader = new StreamReader(new FileStream(Environment.GetEnvironmentVariable("FLOW_SERVER_LOG")!, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return reader.ReadToEnd();
    }

    /// <summary>
    /// A reset adds a period. The tests expect 1 before a reset and 2 after.
    /// </summary>
    static int Periods(TestUser user) => TestApp.Api(HttpMethod.Get, "stimulation-schedule/v2/", user)["periods"]!.Count();

    /// <summary>Logs in a user whose last stimulation was three weeks ago, so the server offers a reset
    /// (the clinic invitation declined beforehand, so the reset popup comes alone).</summary>
    static TestUser StimulatedLongAgo()
    {
        var user = TestApp.NewUser();
        // A stimulation dated 21 days ago is what makes the server offer a schedule reset at
        // login.
        TestApp.Api(HttpMethod.Put, "events/", user, new[]
            { new { event_id = Guid.NewGuid().ToString(), type = "stimulation", device = "mock", date_logged = DateTimeOffset.UtcNow.AddDays(-21), value = 1800 } });
        // Declines the first clinic invitation through the API, so login is not interrupted by the
        // clinic popup.
        var clinic = TestApp.Api(HttpMethod.Get, "clinic/patient/", user)["clinic_connections"]![0]!["clinic"]!["id"];
        TestApp.Api(HttpMethod.Post, "clinic/patient/", user, new { clinic_id = clinic, is_accepted = false });
        return TestApp.LogIn(user, declineClinic: false);
    }

    static void Activate(string code)
    {
        PhoneHost.Type("Activation code", code);
        PhoneHost.Tap("Activate");
    }

    [Fact]
    public void ActivateHeadset_ARefusedCodeIsShownAsNotValid()
    {
        TestApp.LogIn(TestApp.NewUser());
        Present(ActivateHeadsetSubPage.ShowIfNotAlreadyShown);
        Activate("abc123");
        TestApp.WaitFor("This activation code is not valid");
    }

    [Fact]
    public async Task ActivateHeadset_TheLastAttemptsEndInAlertsAndGoHome()
    {
        TestApp.LogIn(TestApp.NewUser());
        // Four refused attempts through the API client, each throwing LicenseException, make the
        // next attempt on screen the fifth.
        for (var i = 0; i < 4; i++)
            await Assert.ThrowsAsync<LicenseException>(() => App.AppManager.MainApiClient.RegisterLicenseOwner("WRONG" + i));

        Present(ActivateHeadsetSubPage.ShowIfNotAlreadyShown);
        Activate("wrong4");
        // The fifth attempt shows both the 24-hour notice and an alert. Close returns to Home.
        TestApp.WaitFor("Too many attempts. Please try again in 24 hours.");
        Assert.Contains("alert: Invalid activation code", PhoneHost.Screen());
        PhoneHost.Tap("Close");
        Assert.IsType<HomeSubPage>(Current);

        Present(ActivateHeadsetSubPage.ShowIfNotAlreadyShown);
        Activate("wrong5");
        // A sixth attempt shows a different alert and again ends on Home.
        TestApp.WaitFor("alert: Can't activate headset");
        PhoneHost.Tap("Close");
        Assert.IsType<HomeSubPage>(Current);
    }

    [Fact]
    public void ResendActivationCode_SendsTheMatchingAddressAndConfirms()
    {
        TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap("SettingsButton");
        PhoneHost.Tap("Headset account");
        PhoneHost.Tap("Send my code again");
        // "order-" plus the first 8 hex digits of a fresh GUID: 6 + 8 = 14 characters, unique per
        // run.
        var email = $"order-{Guid.NewGuid():N}"[..14] + "@example.com";
        PhoneHost.Type("Email address", email);
        PhoneHost.Type("Repeat email address", "typo" + email);
        PhoneHost.Tap("Send");
        TestApp.WaitFor("don't match");
        // The mismatch is caught on the phone, so the address never reaches the server log.
        Assert.DoesNotContain(email, ServerLog());

        // Only the case differs, so the check ignores case and the request goes to the server.
        PhoneHost.Type("Repeat email address", email.ToUpperInvariant());
        PhoneHost.Tap("Send");
        TestApp.WaitFor($"We have sent the activation code again to {email}");
        Assert.Contains($"activation code asked for {email}", ServerLog());
    }

    [Fact]
    public void SubscriptionPages_OpenTheirLinks()
    {
        TestApp.LoggedIn();
        Present(new SubscriptionPausedSubPage("https://billing.example/fix"));
        PhoneHost.Tap("Manage subscription");
        // PhoneHost.Opened holds the links the app opened. Each button is checked by what it added
        // there.
        Assert.Contains("https://billing.example/fix", PhoneHost.Opened);

        Present(new SubscriptionExpiredSubPage());
        PhoneHost.Tap("Go to shop");
        Assert.Contains(PhoneHost.Opened, url => url.Contains("App_SubscriptionExpiredPage"));

        Present(new SubscriptionExpiredSubPage());
        PhoneHost.Tap("I already have a code");
        Assert.IsType<ActivateHeadsetSubPage>(Current);
    }

    [Fact]
    public void StimulationSchedule_ShowsTheServersWeeks()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        // The expected last week is the sum of the weeks of every period the server returns.
        var weeks = TestApp.Api(HttpMethod.Get, "stimulation-schedule/v2/", user)["periods"]!.Sum(period => period["weeks"]!.Count());

        PhoneHost.Tap("tap / Stimulation");
        TestApp.WaitFor($"Week {weeks}");
        Assert.DoesNotContain($"Week {weeks + 1}", PhoneHost.Screen());
        PhoneHost.Tap("Guide");
        // A user with no long break in stimulation gets the guide's reset button disabled.
        Assert.Contains("[Reset schedule] (disabled)", PhoneHost.Screen());
    }

    [Fact]
    public void ResetPopup_StoresTheReset()
    {
        var user = StimulatedLongAgo();
        PhoneHost.Tap(TestApp.WaitFor("Reset schedule"));
        TestApp.WaitFor("Your schedule starts again from the first week.");
        Assert.Equal(2, Periods(user));
    }

    [Fact]
    public void ResetPopup_SkipDismissesItForGood_AndTheGuideStillResetsAfterAConfirmation()
    {
        var user = StimulatedLongAgo();
        PhoneHost.Tap(TestApp.WaitFor("Skip"));
        // Waits one step so the popup can leave before the screen is checked. Server alert items
        // being empty shows the skip was stored.
        PhoneHost.Wait(1);
        Assert.DoesNotContain("Skip", PhoneHost.Screen());
        Assert.Empty(TestApp.Api(HttpMethod.Get, "overview/", user)["alert_items"]!);

        PhoneHost.Tap("tap / Stimulation");
        PhoneHost.Tap("Guide");
        PhoneHost.Tap("Reset schedule");
        TestApp.WaitFor("alert: Reset schedule");
        // Cancel in the confirmation keeps a single period. Only Reset adds the second.
        PhoneHost.Tap("Cancel");
        Assert.Equal(1, Periods(user));
        PhoneHost.Tap("Reset schedule");
        TestApp.WaitFor("alert: Reset schedule");
        PhoneHost.Tap("Reset");
        TestApp.WaitFor("Your schedule has been reset.");
        Assert.Equal(2, Periods(user));
    }

    [Fact]
    public void HeadsetAccount_ShowsTheLicenceAsMissingAndRefusesCodes()
    {
        TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap("SettingsButton");
        PhoneHost.Tap("Headset account");
        TestApp.WaitFor("You don't have an active headset plan.");
        Activate("abc123");
        TestApp.WaitFor("This activation code is not valid");
    }

    [Fact]
    public void InviteMember_YourselfIsRefusedHere_OthersByTheServer()
    {
        TestApp.LoggedIn();
        Present(_ => IPlatformApplication.Current!.Services.GetRequiredService<IRouter>().GoTo(NavigationLocator.Queue(nameof(AddHeadsetAccountMemberSubPage))));
        // Upper-casing the own address is still refused on the phone, so the comparison ignores
        // case and the page stays open.
        PhoneHost.Type("Email address", TestApp.User!.Email.ToUpperInvariant());
        PhoneHost.Tap("Send invitation");
        TestApp.WaitFor("can't invite yourself");
        PhoneHost.Tap("OK");
        Assert.IsType<AddHeadsetAccountMemberSubPage>(Current);

        PhoneHost.Type("Email address", "friend@example.com");
        PhoneHost.Tap("Send invitation");
        // A different address goes to the server. Its refusal ends in an error alert and the page
        // closes.
        TestApp.WaitFor("alert: Unexpected error");
        PhoneHost.Tap("OK");
        Assert.IsNotType<AddHeadsetAccountMemberSubPage>(Current);
    }

    [Theory]
    [InlineData("Accept")]
    [InlineData("Decline")]
    public void AccountInvitation_TheRefusedAnswerIsShownAndFreesThePopupQueue(string answer)
    {
        TestApp.LoggedIn();
        Present(container =>
        {
            // Marks the invitation popup as presenting, the way the popup queue would, so a false
            // IsPresenting afterwards shows the refused answer cleared it.
            App.AppManager.PopupsManager.IsPopupPresenting(true, PopupType.HeadsetAccountInvitation);
            return container.PresentSubPage(new HeadsetAccountInvitationPopup("owner@example.com"), SubPageTransition.SlideVertical);
        });
        TestApp.WaitFor("owner@example.com invited you");
        PhoneHost.Tap(answer);
        TestApp.WaitFor("alert: Unexpected error");
        PhoneHost.Tap("OK");
        Assert.IsNotType<HeadsetAccountInvitationPopup>(Current);
        Assert.False(App.AppManager.PopupsManager.IsPresenting);
    }

    [Fact]
    public void Clinics_TheAcceptedClinicIsListed()
    {
        var user = TestApp.LogIn(TestApp.NewUser(), declineClinic: false);
        // Logging in without declining lets the clinic invitation appear. Accepting it makes the
        // connection active on the server.
        PhoneHost.Tap(TestApp.WaitFor("Accept"));
        PhoneHost.Tap(TestApp.WaitFor("Close"));
        var connection = TestApp.Api(HttpMethod.Get, "clinic/patient/", user)["clinic_connections"]!.Single();
        Assert.Equal("active", (string?)connection["status"]);

        PhoneHost.Tap("SettingsButton");
        PhoneHost.Tap("Item: Clinic");
        TestApp.WaitFor((string)connection["clinic"]!["name"]!);
    }

    [Fact]
    public void Clinics_ADeclinedClinicIsNotListed()
    {
        var user = TestApp.LogIn(TestApp.NewUser(), declineClinic: false);
        PhoneHost.Tap(TestApp.WaitFor("Decline"));
        // Declining removes the connection and the pending invitation on the server. The clinic
        // settings page then says no clinic is connected.
        PhoneHost.Tap(TestApp.WaitFor("Go to settings"));
        TestApp.WaitFor("You are not connected to a clinic.");
        Assert.Empty(TestApp.Api(HttpMethod.Get, "clinic/patient/", user)["clinic_connections"]!);
        Assert.False((bool)TestApp.Api(HttpMethod.Get, "overview/", user)["has_clinic_invitation"]!);
    }

    [Fact]
    public void ClinicianTab_InClinicStimulationStopsAtTheLicenceGate()
    {
        // The clinician account gets a Clinic tab. Starting stimulation there ends at the licence
        // gate after the longer wait.
        TestApp.LogIn(Clinician(), declineClinic: false);
        TestApp.WaitFor("> Clinic");
        PhoneHost.Tap("tap / Clinic");
        PhoneHost.Tap("Start stimulation");
        TestApp.WaitFor("Activate your headset", 30);
    }

    [Fact]
    public void ClinicianTab_StartsNothingForAPatient()
    {
        TestApp.LogIn(TestApp.NewUser());
        // No screen line ends in "> Clinic" for a patient. The clinician page, presented by hand,
        // stays current after its Start is tapped.
        Assert.DoesNotContain(PhoneHost.Screen().Split(Environment.NewLine), line => line.EndsWith("> Clinic"));
        Present(new ClinicianSubPage());
        PhoneHost.Tap("Start stimulation");
        Assert.IsType<ClinicianSubPage>(Current);
    }

    /// <summary>The server's clinician account, registered with the test password on first use.</summary>
    static TestUser Clinician()
    {
        using var http = new HttpClient();
        var body = new StringContent(JsonConvert.SerializeObject(new { email = ClinicianEmail, password = TestApp.Password, lang = "en" }), Encoding.UTF8, "application/json");
        // Blocks on the request. A failed register is taken to mean the account already exists, so
        // the confirmation link is opened only on success.
        using var registered = http.PostAsync(Config.MainApiUrl + "api/v2/register/", body).Result;
        if (registered.IsSuccessStatusCode)
            TestApp.Open(TestApp.MailedLink(ClinicianEmail, "confirm_email"));
        var user = new TestUser(ClinicianEmail, TestApp.Password,
            (string)TestApp.Api(HttpMethod.Post, "auth/", null, new { username = ClinicianEmail, password = TestApp.Password })["token"]!);
        TestApp.Api(HttpMethod.Post, "agreements/", user, new { privacy = true });
        return user;
    }
}
