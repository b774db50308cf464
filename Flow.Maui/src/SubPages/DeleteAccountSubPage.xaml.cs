/*
 * Lets a signed-in user delete their account by confirming with their password. The constructor
 * shows the current user's email and keeps the delete button disabled until the password entry
 * holds non-whitespace text. On click, deletion is refused while the headset is stimulating.
 * Otherwise the password goes to the user manager, each failure result maps to its own localized
 * alert, and success shows an awaited confirmation before logging out.
 */
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeleteAccountSubPage : BaseSubPage
{
	public DeleteAccountSubPage()
	{
		InitializeComponent();
        Title = Lang.DeleteAccountPage_Title;
        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;
        // CurrentUser may be null; the null-conditional then passes null as the format argument
        // instead of throwing.
        EmailInfo.Text = string.Format(Lang.ProfileSubPage_EmailInfo, App.AppManager.UserManager.CurrentUser?.Email);
        // Starts disabled because the password entry begins empty; PasswordEntry_TextChanged
        // enables it later.
        DeleteButton.IsEnabled = false;
        AdjustBottomMarginWhenKeyboardOpeniOS = true;
        UseBottomSafeAreaiOS = false;
	}

    private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Whitespace-only input such as "   " counts as empty, so the button stays disabled.
        DeleteButton.IsEnabled = !string.IsNullOrWhiteSpace(PasswordEntry.Text);
    }

    /// <summary>
    /// Because this is an async void event handler, any exception thrown by DeleteUser escapes this
    /// method uncaught.
    /// </summary>
    private async void DeleteButton_Clicked(object sender, EventArgs e)
    {
        // Checked before any request is sent, so no deletion is attempted while the headset is
        // stimulating.
        if(App.AppManager.Headset.IsStimulating)
        {
            Alert.ShowSafe(Lang.BackgroundStimulationNotification_Title, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
            return;
        }

        // The spinner is shown only around the await and is hidden again before either result path
        // runs.
        DeleteButton.IsActivityIndicatorVisible = true;

        var result = await App.AppManager.UserManager.DeleteUser(PasswordEntry.Text);

        DeleteButton.IsActivityIndicatorVisible = false;

        if (result != DeleteUserResult.Success)
        {
            ShowErrorMessage(result);
            return;
        }

        // Awaited so that logout happens only after the success alert completes.
        await Alert.ShowAsyncSafe(Lang.DeleteAccountPage_SuccessMessage, Lang.DeleteAccountPage_SuccessTitle, Lang.DeleteAccountPage_OkButton);

        Logout();
    }

    /// <summary>
    /// All four DeletionBlocked cases share the generic error title, and any unlisted non-success
    /// value falls to the generic message.
    /// </summary>
    private void ShowErrorMessage(DeleteUserResult result)
    {
        switch (result)
        {
            case DeleteUserResult.NetworkError:
                Alert.ShowSafe(Lang.NetworkErrorAlert_text, Lang.NetworkErrorAlert_title, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.MaintenanceMode:
                Alert.ShowSafe(Lang.MaintenanceModeAlert_text, Lang.MaintenanceModeAlert_title, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.TooManyRequestsError:
                Alert.ShowSafe(Lang.TooManyRequestsAlert_text, Lang.TooManyRequestsAlert_title, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.PasswordMismatch:
                Alert.ShowSafe(Lang.DeleteAccountPage_PasswordMismatchMessage, Lang.DeleteAccountPage_PasswordMismatchTitle, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.DeletionBlockedClinician:
                Alert.ShowSafe(Lang.DeleteAccountPage_ClinicianErrorMessage, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.DeletionBlockedReturnRequest:
                Alert.ShowSafe(Lang.DeleteAccountPage_ReturnRequestErrorMessage, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.DeletionBlockedSubscription:
                Alert.ShowSafe(Lang.DeleteAccountPage_ActiveSubscriptionErrorMessage, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                break;
            case DeleteUserResult.DeletionBlockedOrder:
                Alert.ShowSafe(Lang.DeleteAccountPage_OngoingOrderErrorMessage, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                break;
            default:
                Alert.ShowSafe(Lang.DeleteAccountPage_GenericErrorMessage, Lang.DeleteAccountPage_GenericErrorTitle, Lang.DeleteAccountPage_OkButton);
                break;
        }
    }

    /// <summary>
    /// Logout failures are sent to tracking instead of propagating, because DeleteUser has already
    /// reported success by now.
    /// </summary>
    private void Logout()
    {
        try
        {
            App.AppManager.UserManager.LogoutUser();
        }
        catch (Exception e)
        {
            App.AppManager.TrackingManager.TrackError(e, true);
        }
    }
}
