/*
 * Walks the account flows end to end on the app in the phone host. It taps and types by label and
 * waits for screen text such as "== PageName" markers and "-- alert: title" lines. Each test
 * creates its own user through TestApp and checks results both on screen and against the server.
 * It does that by trying a login with CanLogIn or by reading user and profile fields.
 * Restart(newPhone: false) checks what the app kept between launches, while a plain Restart begins
 * on a new phone.
 */
using System.Text.RegularExpressions;
using Flow.Maui.Host;
using Xunit;

namespace Flow.Maui.Tests.Jobs;

/// <summary>
/// Start, accounts, log in, e-mail, password, privacy, settings and deletion on the app in the phone
/// stand-in, against the backend replacement.
/// </summary>
public class AccountJobTests
{
    /// <summary>
    /// Logs in directly against auth/, without the app, to tell whether the server still accepts
    /// the credentials.
    /// </summary>
    static bool CanLogIn(string email, string password) =>
        TestApp.Send(HttpMethod.Post, "auth/", null, new { username = email, password }).IsSuccessStatusCode;

    /// <summary>On a new phone: StartPage → LoginPage, e-mail and password typed, Log in tapped.</summary>
    static void TypeLogin(string email, string password)
    {
        TestApp.Restart();
        PhoneHost.Tap("Log in");
        PhoneHost.Type("Email address", email);
        PhoneHost.Type("Password", password);
        PhoneHost.Tap("Log in");
    }

    /// <summary>
    /// Waits for an alert with the given title and closes it with Back, so the next step acts on
    /// the page beneath.
    /// </summary>
    static void ShowsAlert(string title)
    {
        TestApp.WaitFor("-- alert: " + title);
        PhoneHost.Back();
    }

    [Fact]
    public async Task TheLoginIsRestored_AStoredStimulationIsSent_AndResumingReloadsTheHome()
    {
        TestApp.Restart();
        TestApp.WaitFor("== StartPage");
        var user = TestApp.LogIn(TestApp.NewUser());
        var app = App.AppManager;
        // A stimulation the app kept as a backup when it was closed.
        app.UserManager.CurrentUserSettings.CurrentStimulationEventBackup = app.StimulationEventsManager.CreateStimulationEvent(1800);
        app.UserManager.SaveUserSettings();

        TestApp.Restart(newPhone: false);
        TestApp.WaitFor("== MainPage");
        await TestApp.WaitUntil(() => (int)TestApp.Api(HttpMethod.Get, "profile/", user)["stimulated_time"]! == 1800);

        // The first recommended card is dismissed on the server while the app sleeps; after resume
        // its title must vanish from the screen, which shows the overview was reloaded.
        var card = TestApp.Api(HttpMethod.Get, "overview/", user)["recommended_items"]![0]!;
        TestApp.WaitFor((string)card["title"]!);
        PhoneHost.Sleep();
        TestApp.Api(HttpMethod.Post, "overview/dismiss/", user, new { item_type = card["type"], key = card["session_key"] });
        PhoneHost.Resume();
        await TestApp.WaitUntil(() => !PhoneHost.Screen().Contains((string)card["title"]!));
        TestApp.WaitFor("== MainPage");
    }

    [Fact]
    public void CreateAccount_RefusesAShortPasswordAnInvalidAndAUsedEmail_ThenRegistersAndLogsIn()
    {
        var used = TestApp.NewUser();
        // Builds a fresh address from "new-" plus the first 8 hex digits of a Guid, then
        // @example.com.
        var email = $"new-{Guid.NewGuid():N}"[..12] + "@example.com";
        TestApp.Restart();
        PhoneHost.Tap("Sign up");
        // Taps Next through the intro screens, however many there are, until the account form
        // shows.
        while (!PhoneHost.Screen().Contains("== CreateAccountPage"))
            PhoneHost.Tap(TestApp.WaitFor("Next"));

        PhoneHost.Type("Email address", email);
        PhoneHost.Type("Password", "short");
        // Done on the password field checks it at once, so the short password is refused before
        // Sign up is tapped.
        PhoneHost.Done("Password");
        ShowsAlert("Weak password");
        PhoneHost.Type("Email address", "not-an-email");
        PhoneHost.Type("Password", TestApp.Password);
        PhoneHost.Tap("Sign up");
        ShowsAlert("Wrong email address");
        PhoneHost.Type("Email address", used.Email);
        PhoneHost.Tap("Sign up");
        // A used e-mail shows the server's message first and then the sign-up failure alert.
        TestApp.WaitFor("An account with this email address already exists.");
        ShowsAlert("Failed to sign up");

        PhoneHost.Type("Email address", email);
        PhoneHost.Tap("Sign up");
        TestApp.WaitFor("== ConfirmEmailPage");
        TestApp.WaitFor(email);
        // The new account can already log in on the server while the app shows the e-mail
        // confirmation page.
        Assert.True(CanLogIn(email, TestApp.Password));
        PhoneHost.Tap("Log out");
        TestApp.WaitFor("== StartPage");
    }

    [Fact]
    public void LogIn_RefusesEmptyFieldsAndAWrongPassword_ThenOpensTheHome()
    {
        var user = TestApp.NewUser();
        // Empty fields and a wrong password both end in the same login-failure alert.
        TypeLogin("", "");
        ShowsAlert("Failed to log in");
        PhoneHost.Type("Email address", user.Email);
        PhoneHost.Type("Password", "wrong-password");
        PhoneHost.Tap("Log in");
        ShowsAlert("Failed to log in");

        PhoneHost.Type("Password", user.Password);
        PhoneHost.Tap("Log in");
        TestApp.WaitFor("== MainPage");
        Assert.Equal(user.Email, App.AppManager.UserManager.CurrentUser.Email);
    }

    [Fact]
    public void ConfirmEmail_ResendSendsANewLink_AndOpeningItMovesOnToThePrivacyPage()
    {
        var user = TestApp.NewUser(confirmed: false, privacy: false);
        var first = TestApp.MailedLink(user.Email, "confirm_email");
        TypeLogin(user.Email, user.Password);
        TestApp.WaitFor("== ConfirmEmailPage");
        // After a restart on the same phone, the unconfirmed user lands on the confirmation page
        // again.
        TestApp.Restart(newPhone: false);
        TestApp.WaitFor("== ConfirmEmailPage");

        PhoneHost.Tap("Resend email");
        ShowsAlert("Email sent");
        var resent = TestApp.MailedLink(user.Email, "confirm_email");
        // Resend must mail a link different from the first, and opening that link moves the app on
        // to the privacy page.
        Assert.NotEqual(first, resent);
        TestApp.Open(resent);
        TestApp.WaitFor("== PrivacyAgreementPage");
    }

    [Fact]
    public void ForgotPassword_TheServerMailsAResetLink_AndTheAppConfirmsIt()
    {
        var user = TestApp.NewUser();
        TestApp.Restart();
        PhoneHost.Tap("Log in");
        PhoneHost.Type("Email address", user.Email);
        PhoneHost.Tap("Forgot password?");
        TestApp.WaitFor("-- alert: Reset password");
        TestApp.WaitFor(user.Email);

        var link = TestApp.MailedLink(user.Email, "reset_password");
        // The new password is posted to the reset link directly, outside the app; .Result blocks
        // the test until the reply arrives.
        using var reset = new HttpClient().PostAsync(link, new FormUrlEncodedContent([new("password", "a-new-password")])).Result;
        Assert.True(reset.IsSuccessStatusCode);
        Assert.True(CanLogIn(user.Email, "a-new-password"));
    }

    [Fact]
    public void PrivacyPolicy_ShowsTheServersTitle_AndItsAcceptanceIsStored()
    {
        var user = TestApp.NewUser(privacy: false);
        // Reads the <title> of the server's English privacy page; the app must show the same text
        // as a tappable item.
        var title = Regex.Match(TestApp.Open(Config.MainApiUrl + "app/sign_up/privacy/en"), "<title>(.*?)</title>").Groups[1].Value;
        TypeLogin(user.Email, user.Password);
        TestApp.WaitFor("== PrivacyAgreementPage");
        // Next stays disabled until the policy item is tapped.
        TestApp.WaitFor("[Next] (disabled)");

        PhoneHost.Tap(TestApp.WaitFor(title));
        PhoneHost.Tap("Next");
        TestApp.WaitFor("== MainPage");
        Assert.True((bool)TestApp.Api(HttpMethod.Get, "user/", user)["privacy_approved"]!);
    }

    [Fact]
    public void Settings_OpenTheirLinks_AndLogOutReturnsToTheStartPageForGood()
    {
        TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap("SettingsButton");
        PhoneHost.Tap(TestApp.WaitFor("Privacy policy"));
        PhoneHost.Tap("Leave the app");
        // Confirming "Leave the app" makes the phone host record the privacy URL in Opened.
        Assert.Contains(Config.MainApiUrl + "app/sign_up/privacy/en", PhoneHost.Opened);

        PhoneHost.Tap("Log out");
        TestApp.WaitFor("== StartPage");
        // A restart on the same phone must stay on the StartPage, so logging out also cleared the
        // stored login.
        TestApp.Restart(newPhone: false);
        TestApp.WaitFor("== StartPage");
    }

    [Fact]
    public void DeleteAccount_RefusesAWrongPassword_ThenDeletesAndLogsOut()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        PhoneHost.Tap("SettingsButton");
        PhoneHost.Tap(TestApp.WaitFor("Delete account"));
        PhoneHost.Type("Password", "wrong-password");
        PhoneHost.Tap("Delete account");
        ShowsAlert("Incorrect password");
        // A wrong password leaves the account working on the server.
        Assert.True(CanLogIn(user.Email, user.Password));

        PhoneHost.Type("Password", user.Password);
        PhoneHost.Tap("Delete account");
        ShowsAlert("Account deleted");
        TestApp.WaitFor("== StartPage");
        // After deletion the server refuses the old credentials.
        Assert.False(CanLogIn(user.Email, user.Password));
    }
}
