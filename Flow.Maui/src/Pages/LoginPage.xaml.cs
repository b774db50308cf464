/*
 * Signs a user in with email and password and then routes them. An unconfirmed email pushes the
 * confirm-email page. A missing privacy approval opens the privacy agreement page. Otherwise the
 * main page opens. The page also sends a password reset to the typed email. The isLoggingIn flag
 * makes the button and the password field's Return key share one guarded login path, so only one
 * attempt runs at a time.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;

namespace Flow.Maui.Pages;

public partial class LoginPage : BasePage
{
    /// <summary>
    /// Set for the whole of a login attempt, so a second tap or Return press while the request is
    /// awaited is ignored.
    /// </summary>
    bool isLoggingIn;
    /// <summary>
    /// Only trailing spaces are dropped. With a leading space, the text no longer equals the parsed
    /// address in IsEmailValid, so it is rejected.
    /// </summary>
    string Email => EmailEntry.Text.TrimEnd(' ');
    string Password => PasswordEntry.Text;

    /// <summary>
    /// Hides the navigation bar and leaves an empty back title for pages pushed from here. Lets the
    /// login button show a spinner, and keeps the iOS content inside the safe area.
    /// </summary>
    public LoginPage()
    {
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        NavigationPage.SetHasNavigationBar(this, false);
        LoginButton.HasActivityIndicator = true;
        On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetUseSafeArea(true);
    }

    /// <summary>
    /// Clears both fields each time the page appears, including on returning from the pushed
    /// confirm-email page, then focuses the email field.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        EmailEntry.Text = string.Empty;
        PasswordEntry.Text = string.Empty;
        EmailEntry.Focus();
    }

    async void BackButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    async void LoginButton_Clicked(object sender, EventArgs e)
    {
        // Ignores the click while an earlier attempt is still awaiting its result.
        if (isLoggingIn) return;
        isLoggingIn = true;

        if (IsEmailValid(Email) && !string.IsNullOrWhiteSpace(Password))
        {
            // The spinner is shown only once local validation passes, so invalid input never shows
            // it.
            LoginButton.IsActivityIndicatorVisible = true;
            var result = await App.AppManager.UserManager.LoginUser(Email, Password);

            switch (result)
            {
                case LoginUserResult.Failure:
                    await Alert.Show(this, Lang.LoginPage_Failed_to_login, Lang.LoginPage_Check_username_and_password,
                        Lang.Alert_close);
                    break;
                case LoginUserResult.NetworkError:
                    await Alert.NetworkError();
                    // Internet is not working
                    break;
                case LoginUserResult.MaintenanceMode:
                    await Alert.MaintenanceModeError();
                    // API is unavailable
                    break;
                case LoginUserResult.TooManyRequestsError:
                    await Alert.TooManyRequestsError();
                    // Too many requests
                    break;
                case LoginUserResult.Success:
                    await CheckIfUserHasConfirmedEmail();
                    break;
                // Clears the flag before throwing, because the throw skips the reset at the end of
                // the method.
                default:
                    isLoggingIn = false;
                    throw new ArgumentOutOfRangeException();
            }

            // Hidden after every handled result, including Success once routing has run.
            LoginButton.IsActivityIndicatorVisible = false;
        }
        else
        {
            await Alert.Show(this, Lang.LoginPage_Failed_to_login, Lang.LoginPage_Check_username_and_password, Lang.Alert_close);
        }

        isLoggingIn = false;
    }

    /// <summary>
    /// Relies on UserManager already holding the user that LoginUser just signed in.
    /// </summary>
    async Task CheckIfUserHasConfirmedEmail()
    {
        if (App.AppManager.UserManager.IsEmailAddressConfirmed)
        {
            await CheckIfUserHasApprovedPrivacyAgreement();
        }
        else
        {
            // Pushed onto this page's navigation stack, unlike the ShowPage calls below, so the
            // user can come back to this login page.
            await Navigation.PushAsync(new ConfirmEmailPage());
        }
    }

    async Task CheckIfUserHasApprovedPrivacyAgreement()
    {
        bool isPrivacyAgreementApproved = App.AppManager.UserManager.HasApprovedAgreement(AgreementType.Privacy);

        if (isPrivacyAgreementApproved)
        {
            await App.PageController.ShowPage(new MainPage());
        }
        else
        {
            await App.PageController.ShowPage(new PrivacyAgreementPage());
        }
    }

    /// <summary>
    /// The label is disabled while the request runs so it cannot be tapped twice; every branch ends
    /// by re-enabling it. Only ApiClientException is caught here; it is logged, tracked and shown
    /// as an alert.
    /// </summary>
    async void OnForgotPasswordClicked(object sender, EventArgs e)
    {
        ForgotPasswordLabel.IsEnabled = false;
        if (IsEmailValid(Email))
        {
            try
            {
                await App.AppManager.MainApiClient.ResetPassword(Email);
                await DisplayAlert(Lang.LoginScreen_Reset_password, string.Format(Lang.LoginScreen_Password_reset_sent, Email),
                    Lang.Alert_close);
            }
            catch (ApiClientException ex)
            {
                Console.WriteLine(ex);
                App.AppManager.TrackingManager.TrackError(ex, true);
                await Alert.ShowFromException(ex);
            }
        }
        else
        {
            // Separates an empty email from a malformed one so each gets its own message.
            if (string.IsNullOrWhiteSpace(Email)) {
                await DisplayAlert(Lang.LoginScreen_Missing_e_mail, Lang.LoginScreen_Missing_email_message, Lang.Alert_close);
            } else {
                await DisplayAlert(Lang.Login_Wrong_e_mail_address, Lang.Login_E_mail_address_is_not_valid, Lang.Alert_close);
            }
        }

        ForgotPasswordLabel.IsEnabled = true;
    }

    void EmailEntry_Completed(object sender, EventArgs e)
    {
        PasswordEntry.Focus();
    }

    void PasswordEntry_Completed(object sender, EventArgs e)
    {
        // Return on the password field submits through the same handler, so the isLoggingIn guard
        // covers both ways in.
        LoginButton_Clicked(sender, e);
    }

    /// <summary>
    /// True only when the text is not blank, parses as a MailAddress, and the parsed Address equals
    /// the whole input. A display-name form such as a name followed by an address in angle brackets
    /// parses, but its Address differs, so it returns false. Unparsable text throws FormatException
    /// and returns false.
    /// </summary>
    public static bool IsEmailValid(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        try
        {
            var mailAddr = new System.Net.Mail.MailAddress(email);

            return mailAddr.Address == email;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
