/*
 * Collects an email address and sends a license-member invite through the main API client. Typing
 * enables the send button, and the return key and the button share one send path that normalizes
 * the address and refuses the signed-in user's own email. On success it raises InviteSent and
 * slides the page away; on an API error it shows an alert and closes the page without animation.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddHeadsetAccountMemberSubPage : BaseSubPage
    {
        /// <summary>
        /// Blocks a second send while the first is still awaiting. It is reset in finally, so a
        /// refused or failed send can be retried.
        /// </summary>
        bool isSendingInvite = false;

        public event Action InviteSent;

        public AddHeadsetAccountMemberSubPage()
		{
			InitializeComponent();

            ShowToolbarCloseButton = true;
            SendButton.IsEnabled = false;
            AdjustBottomMarginWhenKeyboardOpeniOS = true;
        }

        private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
            // Null text counts as empty, so the button stays disabled.
            SendButton.IsEnabled = EmailEntry.Text?.Length > 0;
        }

        private void EmailEntry_Completed(object sender, EventArgs e)
        {
            SendButton_Clicked(sender, e);
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (isSendingInvite)
                    return;

                isSendingInvite = true;

                var email = EmailEntry.Text?.Trim().ToLower() ?? "";

                if (!await CanSendInvite(email))
                    return;

                SendButton.IsActivityIndicatorVisible = true;

                await App.AppManager.MainApiClient.InviteLicenseMember(email);

                InviteSent?.Invoke();

                ParentContainer?.DismissCurrentSubPage(Views.SubPageTransition.SlideHorizontal);
            }
            catch (ApiClientException ex)
            {
                SendButton.IsActivityIndicatorVisible = false;

                await Alert.ShowFromException(ex);

                ParentContainer?.DismissCurrentSubPage(Views.SubPageTransition.None);
            }
            finally
            {
                isSendingInvite = false;
            }
        }

        async Task<bool> CanSendInvite(string email)
        {
            // Exact string equality. With no signed-in user the right side is null, and it never
            // matches the non-null email.
            if (email == App.AppManager.UserManager.CurrentUser?.Email)
            {
                var message = string.Format(Lang.AddMemberPage_CantInviteYourself, email);

                await Alert.ShowAsyncSafe(message, Lang.AddMemberPage_ErrorTitle, Lang.AddMemberPage_ErrorOk);

                return false;
            }

            return true;
        }
    }
}
