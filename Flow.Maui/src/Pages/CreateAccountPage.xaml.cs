/*
 * Runs the sign-up screen. The page checks the email and password on the device, registers the
 * account through the user manager, then logs in with the same credentials and sends the user on
 * to email confirmation, the privacy agreement or the main page. Each failure result is shown as a
 * localized alert. The isSigningUp flag is shared by the button click and the password field's
 * Completed event, so only one attempt runs at a time. The button's activity indicator stays
 * visible while the register and login calls are pending.
 */
using Flow.Maui.Managers;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;

namespace Flow.Maui.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreateAccountPage : BasePage
{
    /// <summary>
    /// Minimum password length, used both to enable the button as the user types and to check again
    /// on submit. With 7 characters the button stays disabled, and a submit from the keyboard shows
    /// the too-short alert.
    /// </summary>
    public const int PASSWORD_MIN_LENGTH = 8;
    /// <summary>
    /// Stays true for a whole attempt, across alerts and network awaits, so a second tap or
    /// keyboard submit returns at once instead of starting a parallel registration.
    /// </summary>
    private bool isSigningUp = false;

    public CreateAccountPage()
    {
        InitializeComponent();
        NavigationPage.SetBackButtonTitle(this, "");
        // The navigation bar is hidden, so leaving the page relies on BackButton_Clicked.
        NavigationPage.SetHasNavigationBar(this, false);
        SignUpButton.HasActivityIndicator = true;
        On<iOS>().SetUseSafeArea(true);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Both fields are cleared every time the page appears, including when the user returns
        // from ConfirmEmailPage, so earlier credentials are never shown again.
        EmailEntry.Text = string.Empty;
        PasswordEntry.Text = string.Empty;
        EmailEntry.Focus();
    }

    private async void BackButton_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
    private string Email
    {
        get
        {
            return EmailEntry.Text.TrimEnd(' ');
        }
    }

    private string Password
    {
        get
        {
            // Returned exactly as typed, so any spaces count toward the length check and are sent
            // to the server.
            return PasswordEntry.Text;
        }
    }

    private async void SignUpButton_Clicked(object sender, EventArgs e)
    {
        if (isSigningUp)
            return;

        isSigningUp = true;

        // The checks run in order: password length first, then email. An empty email with a short
        // password therefore shows only the password alert.
        if (PasswordEntry.Text.Length < PASSWORD_MIN_LENGTH)
        {
            await DisplayAlert(Localization.Lang.SignUp_Wrong_password, Localization.Lang.SignUpScreen_Password_too_short, Localization.Lang.Alert_close);
        }
        else if (!LoginPage.IsEmailValid(Email))
        {
            // A blank email and a malformed email get different alerts.
            if (string.IsNullOrWhiteSpace(Email))
            {
                await DisplayAlert(Localization.Lang.LoginScreen_Missing_e_mail, Localization.Lang.LoginScreen_Missing_email_message, Localization.Lang.Alert_close);
            }
            else
            {
                await DisplayAlert(Localization.Lang.SignUp_Clicked_Wrong_e_mail_address, Localization.Lang.SignUp_E_mail_address_is_not_valid, Localization.Lang.Alert_close);
            }
        }
        else if (PasswordEntry.Text != null)
        {
            await RegisterUser();
        }

        // Reached after every branch, including alert-only ones, so the indicator is hidden and
        // the button accepts another attempt.
        SignUpButton.IsActivityIndicatorVisible = false;

        isSigningUp = false;
    }

    /// <summary>
    /// Shows the indicator, then maps each registration result to an alert. Only Success goes on to
    /// LoginUser with the same Email and Password.
    /// </summary>
    private async Task RegisterUser()
    {
        SignUpButton.IsActivityIndicatorVisible = true;
        RegisterUserResult registerResult = await App.AppManager.UserManager.RegisterUser(Email, Password);
        switch (registerResult)
        {
            case RegisterUserResult.Success:
                await LoginUser();
                break;
            case RegisterUserResult.AlreadyRegistered:
                await DisplayAlert(Localization.Lang.SignUpScreen_Failed_to_sign_up, Localization.Lang.SignUpScreen_Email_is_used, Localization.Lang.Alert_close);
                break;
            case Managers.RegisterUserResult.TooShortPassword:
                await DisplayAlert(Localization.Lang.SignUp_Wrong_password, Localization.Lang.SignUpScreen_Password_too_short, Localization.Lang.Alert_close);
                break;
            case Managers.RegisterUserResult.TooCommonPassword:
                await DisplayAlert(Localization.Lang.SignUp_Wrong_password, Localization.Lang.SignUpScreen_Password_too_common, Localization.Lang.Alert_close);
                break;
            case RegisterUserResult.Failure:
                await DisplayAlert(Localization.Lang.SignUpScreen_Failed_to_sign_up, Localization.Lang.SignUpScreen_check_email_and_password_message, Localization.Lang.Alert_close);
                break;
            case RegisterUserResult.NetworkError:
                await DisplayAlert(Localization.Lang.NetworkErrorAlert_title, Localization.Lang.NetworkErrorAlert_text, Localization.Lang.Alert_close);
                break;
            case Managers.RegisterUserResult.Blacklisted:
                await DisplayAlert(Localization.Lang.SignUpScreen_Failed_to_sign_up, Localization.Lang.SignUpScreen_email_blacklisted_message, Localization.Lang.Alert_close);
                break;
            case RegisterUserResult.MaintenanceMode:
                await DisplayAlert(Localization.Lang.MaintenanceModeAlert_title, Localization.Lang.MaintenanceModeAlert_text, Localization.Lang.Alert_close);
                break;
            case Managers.RegisterUserResult.TooManyRequestsError:
                await DisplayAlert(Localization.Lang.TooManyRequestsAlert_title, Localization.Lang.TooManyRequestsAlert_text, Localization.Lang.Alert_close);
                break;
            default:
                // Any result not listed above is reported to tracking before a generic alert is
                // shown.
                App.AppManager.TrackingManager.TrackError(new Exception("Sign up failed"), true);
                await DisplayAlert(Localization.Lang.SignUpScreen_Failed_to_sign_up, Localization.Lang.SignUpScreen_Failed_to_sign_up, Localization.Lang.Alert_close);
                break;
        }
        SignUpButton.IsActivityIndicatorVisible = false;
    }

    private async Task LoginUser()
    {
        // Logs in right after registering so the new account has a session. Signup tracking waits
        // for a successful login because it reads the current user's id and email, and the ?.
        // operator passes null if there is no user.
        LoginUserResult loginResult = await App.AppManager.UserManager.LoginUser(Email, Password);
        switch (loginResult)
        {
            case LoginUserResult.Success:
                App.AppManager.TrackingManager.TrackUserSignup(App.AppManager.UserManager.CurrentUser?.Id, App.AppManager.UserManager.CurrentUser?.Email);
                await CheckIfUserHasConfirmedEmail();
                break;
            case LoginUserResult.Failure:
                await DisplayAlert(Localization.Lang.Login_Failed_to_login, Localization.Lang.LoginScreen_Failed_to_login_message, Localization.Lang.Alert_close);
                break;
            case LoginUserResult.NetworkError:
                await DisplayAlert(Localization.Lang.NetworkErrorAlert_title, Localization.Lang.NetworkErrorAlert_text, Localization.Lang.Alert_close);
                break;
            case LoginUserResult.MaintenanceMode:
                await DisplayAlert(Localization.Lang.MaintenanceModeAlert_title, Localization.Lang.MaintenanceModeAlert_text, Localization.Lang.Alert_close);
                break;
            case LoginUserResult.TooManyRequestsError:
                await DisplayAlert(Localization.Lang.TooManyRequestsAlert_title, Localization.Lang.TooManyRequestsAlert_text, Localization.Lang.Alert_close);
                break;
            default:
                await DisplayAlert(Localization.Lang.Login_Failed_to_login, Localization.Lang.LoginScreen_Failed_to_login_message, Localization.Lang.Alert_close);
                break;
        }
        SignUpButton.IsActivityIndicatorVisible = false;
    }

    private async Task CheckIfUserHasConfirmedEmail()
    {
        // An unconfirmed email pushes ConfirmEmailPage onto this navigation stack. A confirmed one
        // goes straight on to the agreement check.
        if (App.AppManager.UserManager.IsEmailAddressConfirmed)
        {
            await CheckIfUserHasApprovedPrivacyAgreement();
        }
        else
        {
            await Navigation.PushAsync(new ConfirmEmailPage());
        }
    }

    private async Task CheckIfUserHasApprovedPrivacyAgreement()
    {
        bool isPrivacyAgreementApproved = App.AppManager.UserManager.HasApprovedAgreement(AgreementType.Privacy);
        if (isPrivacyAgreementApproved)
        {
            // The next page is shown through the page controller, not pushed onto this navigation
            // stack.
            await App.PageController.ShowPage(new MainPage());
        }
        else
        {
            await App.PageController.ShowPage(new PrivacyAgreementPage());
        }
    }
    private void EmailEntry_Completed(object sender, EventArgs e)
    {
        PasswordEntry.Focus();
    }

    private void PasswordEntry_Completed(object sender, EventArgs e)
    {
        // The keyboard's submit action reuses the click handler, so the same isSigningUp guard and
        // validation apply even while the button is disabled.
        SignUpButton_Clicked(sender, e);
    }

    private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Enables the button once the password has at least PASSWORD_MIN_LENGTH characters, and
        // disables it again below that.
        SignUpButton.IsEnabled = PasswordEntry.Text.Length >= PASSWORD_MIN_LENGTH;
    }
}
