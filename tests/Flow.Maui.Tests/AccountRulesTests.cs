/*
 * Checks account rules through the app's managers and pages against a server reached through
 * TestApp. E-mail validation is a static check with no server call. The registration, deletion and
 * expired-login tests create real accounts and read the results the UserManager or the app derives
 * from the server's replies. The login and log-out tests drive the shared App.AppManager on the
 * phone host by taps and screen waits, so they need TestApp.LogIn first. Tests that log in or
 * connect a headset undo that in finally blocks, so later tests start from a known state.
 */
using Flow.Maui.Headset;
using Flow.Maui.Host;
using Flow.Maui.Managers;
using Flow.Maui.Pages;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// The rules the account pages rest on: which e-mail the pages let through, what the server's
/// refusals of a registration or a deletion become, and that a login the server no longer knows ends.
/// </summary>
public class AccountRulesTests
{
    static string NewEmail(string domain = "example.com") => $"rule-{Guid.NewGuid():N}"[..13] + "@" + domain;

    /// <summary>
    /// By these cases, blank input, a missing domain and a display-name form fail, while a domain
    /// without a dot such as ann@example passes.
    /// </summary>
    [Theory]
    [InlineData("", false)]
    [InlineData("   ", false)]
    [InlineData("ann@", false)]
    [InlineData("Ann <ann@example.com>", false)]
    [InlineData("ann@example.com", true)]
    [InlineData("ann@example", true)]
    public void TheLoginAndSignUpPagesLetThroughOnlyABareAddress(string email, bool valid)
    {
        Assert.Equal(valid, LoginPage.IsEmailValid(email));
    }

    [Theory]
    [InlineData("used", RegisterUserResult.AlreadyRegistered)]
    [InlineData("blocked.example", RegisterUserResult.Blacklisted)]
    [InlineData("short", RegisterUserResult.TooShortPassword)]
    [InlineData("password1", RegisterUserResult.TooCommonPassword)]
    [InlineData("ann@example", RegisterUserResult.Failure)]
    public async Task RegisterUser_TellsTheServersRefusalsApart(string refused, RegisterUserResult expected)
    {
        var app = TestApp.Start();
        // Each refusal needs its own input. "used" takes an existing user's e-mail. The blocked
        // domain gets a fresh address under it. "ann@example", which the page check accepts, is
        // sent as the e-mail. The other cases send a fresh address with the refused string as the
        // password.
        var (email, password) = refused switch
        {
            "used" => (TestApp.NewUser().Email, TestApp.Password),
            "blocked.example" => (NewEmail(refused), TestApp.Password),
            "ann@example" => (refused, TestApp.Password),
            _ => (NewEmail(), refused),
        };

        Assert.Equal(expected, await app.UserManager.RegisterUser(email, password));
    }

    [Fact]
    public async Task DeleteUser_TellsTheServersBlockOfAClinicianAccount()
    {
        const string clinician = "clinician@riverside-clinic.example";
        // Registers the fixed clinician account and opens its mailed confirmation link only when
        // the server accepts it; on any refusal, e.g. on a repeat run, the existing account is
        // used.
        using (var registered = TestApp.Send(HttpMethod.Post, "register/", null, new { email = clinician, password = TestApp.Password, lang = "en" }))
            if (registered.IsSuccessStatusCode)
                TestApp.Open(TestApp.MailedLink(clinician, "confirm_email"));
        var users = TestApp.Restart().UserManager;
        Assert.Equal(LoginUserResult.Success, await users.LoginUser(clinician, TestApp.Password));
        try
        {
            Assert.Equal(DeleteUserResult.DeletionBlockedClinician, await users.DeleteUser(TestApp.Password));
        }
        finally
        {
            // Logging out in finally keeps the clinician's login from carrying over, whether or
            // not the assertion held.
            users.LogoutUser();
        }
    }

    [Fact]
    public void ALoginTheServerNoLongerKnows_EndsOnTheStartPage()
    {
        var user = TestApp.LogIn(TestApp.NewUser());
        // The account is deleted elsewhere, which ends each of its logins on the server.
        TestApp.Api(HttpMethod.Post, "user/delete/", user, new { password = user.Password });

        // Sleep and then Resume is the step under test: after it the app must show the StartPage
        // and report no login.
        PhoneHost.Sleep();
        PhoneHost.Resume();

        TestApp.WaitFor("== StartPage");
        Assert.False(App.AppManager.UserManager.IsLoggedIn);
        // A restart on the same phone must also open on the StartPage, so the ended login was not
        // left stored.
        TestApp.Restart(newPhone: false);
        TestApp.WaitFor("== StartPage");
    }

    [Fact]
    public async Task LogOut_IsRefusedWhileTheHeadsetStimulates()
    {
        TestApp.LogIn(TestApp.NewUser());
        var app = App.AppManager;
        var headset = app.Headset;
        // Connects a headset with Id "ABC" only if none is connected yet, so a connection left by
        // an earlier test is reused.
        if (!headset.IsConnected)
            Assert.True(await headset.Connect(new BasePeripheral { Id = "ABC" }));
        // Stimulation needs electrodes detected first, so the test waits for UserDetected before
        // creating and starting the session.
        await headset.StartWaitingForElectrodes();
        await TestApp.WaitUntil(() => headset.StimulationStatus == HeadsetStimulationStatus.UserDetected);
        app.InitNewStimulationSession();
        try
        {
            await app.CurrentStimulationSession!.Start();
            await TestApp.WaitUntil(() => headset.IsStimulating);
            // The blocking taps and waits run on a pool thread; the alert title shows that the
            // log-out was refused, and Back closes the alert.
            await Task.Run(() =>
            {
                PhoneHost.Tap("SettingsButton");
                PhoneHost.Tap(TestApp.WaitFor("Log out"));
                TestApp.WaitFor("-- alert: Can't log out");
                PhoneHost.Back();
            });
            Assert.True(app.UserManager.IsLoggedIn);
        }
        finally
        {
            // Disconnecting in finally leaves no connected headset behind, even when an assertion
            // fails.
            await headset.Disconnect();
        }
    }
}
