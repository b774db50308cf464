/*
 * Shows a license member invitation from an owner email and lets the user accept or decline it
 * through the main API client. Accepting replaces this page with an accepted or failed popup in
 * the same parent container. Declining, or an accept error with no matching failure case,
 * dismisses the page and tells the popups manager it is no longer presenting. isDisappearing is
 * set before each programmatic Dismiss so the OnDisappearing override does not dismiss a second
 * time.
 */
using Flow.Maui.Api;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Flow.Maui.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeadsetAccountInvitationPopup : BaseSubPage {
    bool isDisappearing = false;

    string ownerEmail = "";

    public HeadsetAccountInvitationPopup(string ownerEmail) {
        InitializeComponent();

        AllowNativeBackButton = false;
        DimBackground = true;
        ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;

        this.ownerEmail = ownerEmail;

        InvitationSubtitle.Text = String.Format(Localization.Lang.HeadsetAccountInvitation_Subtitle, ownerEmail);
    }

    public override void OnDisappearing() {
        // Re-entry guard: after the first call, later calls return without running
        // base.OnDisappearing or Dismiss again.
        if (isDisappearing)
            return;
        isDisappearing = true;
        base.OnDisappearing();
        Dismiss(SubPageTransition.SlideVertical);
    }

    async void AcceptInvitation(object sender, EventArgs e) {
        try {
            AcceptButton.IsActivityIndicatorVisible = true;
            await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, true, false);
            SetUpSuccessPopup();
        }
        catch (LicenseInvitationException ex) {
            AcceptButton.IsActivityIndicatorVisible = false;
            // Only a "user-not-allowed" error carrying license metadata becomes a failed popup. A
            // connection type other than "owner" or "member" changes nothing, so the page stays
            // open with its spinner hidden.
            if (ex.ErrorCode == "user-not-allowed" && ex.ErrorMeta.License != null) {
                if (ex.ErrorMeta.License.ConnectionType == "owner") {
                    SetUpFailPopup(HeadsetInvitationFailureReason.UserAlreayOwner);
                }
                else if (ex.ErrorMeta.License.ConnectionType == "member") {
                    SetUpFailPopup(HeadsetInvitationFailureReason.UserAlreayMember);
                }
            } else {
                await Alert.ShowFromException(ex);
                isDisappearing = true;
                await Dismiss(SubPageTransition.SlideVertical);
                App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.HeadsetAccountInvitation);
            }
        }
    }

    async void DeclineInvitation(object sender, EventArgs e) {
        try {
            DeclineButton.IsActivityIndicatorVisible = true;
            await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, false, false);
        }
        catch (ApiClientException ex) {
            DeclineButton.IsActivityIndicatorVisible = false;
            await Alert.ShowFromException(ex);
        }
        finally {
            // Runs both after a successful decline and after an ApiClientException alert, so the
            // page closes either way.
            isDisappearing = true;
            await Dismiss(SubPageTransition.SlideVertical);
            App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.HeadsetAccountInvitation);
        }
    }

    async void SetUpFailPopup(HeadsetInvitationFailureReason failReason) {
        // ParentContainer is read before Dismiss, and the next popup is shown in that same
        // container. With no container, nothing is dismissed or presented.
        var parentContainer = ParentContainer;
        if (parentContainer is null)
            return;
        isDisappearing = true;
        await Dismiss(SubPageTransition.SlideVertical);
        await parentContainer.PresentSubPage(new HeadsetAccountInvitationFailedPopup(ownerEmail, failReason), SubPageTransition.SlideVertical);
    }

    async void SetUpSuccessPopup() {
        var parentContainer = ParentContainer;
        if (parentContainer is null)
            return;
        isDisappearing = true;
        await Dismiss(SubPageTransition.SlideVertical);
        await parentContainer.PresentSubPage(new HeadsetAccountInvitationAcceptedPopup(), SubPageTransition.SlideVertical);
    }
}
