/*
 * Shows a non-dismissable popup after a headset account invitation fails, with its heading, text
 * and two buttons chosen by the failure reason. The constructor stores the owner's email and wires
 * the buttons. The handlers answer the invitation through the API or open a follow-up subpage,
 * then dismiss the popup. The isDisappearing flag is set before each dismissal so OnDisappearing
 * does not dismiss a second time.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Views;

using System.Diagnostics.CodeAnalysis;

namespace Flow.Maui.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
[SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Generated.")]
public partial class HeadsetAccountInvitationFailedPopup : BaseSubPage {
    private bool isDisappearing = false;

    private string ownerEmail = "";

    public HeadsetAccountInvitationFailedPopup(string ownerEmail, HeadsetInvitationFailureReason failureReason) {
        InitializeComponent();
        AllowNativeBackButton = false;
        DimBackground= true;
        // Read once at construction, so a later change in stimulation state does not update this
        // button.
        ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        this.ownerEmail = ownerEmail;
        SetUpPopup(failureReason);
    }

    /// <summary>
    /// Only the first call runs the base handler and dismisses with a vertical slide; any later
    /// call returns at once.
    /// </summary>
    public override void OnDisappearing() {
        if (isDisappearing) {
            return;
        }
        isDisappearing = true;
        base.OnDisappearing();
        Dismiss(SubPageTransition.SlideVertical);
    }

    private void SetUpPopup(HeadsetInvitationFailureReason failReason) {
        // A reason other than these two sets no text and attaches no click handler, so neither
        // button does anything.
        switch (failReason) {
            case HeadsetInvitationFailureReason.UserAlreayOwner:
                Heading.Text = Lang.HeadsetAccountInvitationErrorOwner_Heading;
                Subtitle.Text= Lang.HeadsetAccountInvitationErrorOwner_Text;
                AcceptButton.Text = Lang.HeadsetAccountInvitationErrorOwner_Button_Accept;
                DeclineButton.Text = Lang.HeadsetAccountInvitationErrorOwner_Button_Decline;
                AcceptButton.Clicked += GoToHeadsetAccountSettings;
                DeclineButton.Clicked += DeclineInvitation;
                break;
            case HeadsetInvitationFailureReason.UserAlreayMember:
                Heading.Text= Lang.HeadsetAccountInvitationErrorMember_Heading;
                Subtitle.Text= Lang.HeadsetAccountInvitationErrorMember_Text;
                AcceptButton.Text= Lang.HeadsetAccountInvitationErrorMember_Button_Accept;
                DeclineButton.Text= Lang.HeadsetAccountInvitationErrorMember_Button_Decline;
                AcceptButton.Clicked += SwitchToNewPlan;
                DeclineButton.Clicked += DeclineInvitation;
                break;
        }
    }

    /// <summary>
    /// Declines the invitation from ownerEmail and closes the popup once the request completes.
    /// </summary>
    private async void DeclineInvitation(object sender, EventArgs e) {
        await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, false);

        ClosePopup(sender, e);
    }

    /// <summary>
    /// The flag is set before awaiting Dismiss, and the popups manager is told the invitation popup
    /// has ended only after the slide-out finishes.
    /// </summary>
    private async void ClosePopup(object sender, EventArgs e) {
        isDisappearing = true;
        await Dismiss(SubPageTransition.SlideVertical);
        App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
    }

    /// <summary>
    /// Accepts with an extra true argument. An ApiClientException shows an alert and closes the
    /// popup normally. Without a SubPageContainer parent, a successful accept leaves this popup
    /// open.
    /// </summary>
    private async void SwitchToNewPlan(object sender, EventArgs e) {
        try {
            await App.AppManager.MainApiClient.RespondToLicenseMemberInvitation(ownerEmail, true, true);

            if (ParentContainer is SubPageContainer parentContainer) {
                isDisappearing = true;
                // Not awaited, so the accepted popup starts presenting while this one is still
                // sliding out.
                Dismiss(SubPageTransition.SlideVertical);

                await parentContainer.PresentSubPage(new HeadsetAccountInvitationAcceptedPopup(), SubPageTransition.SlideVertical);
            }
        } catch (ApiClientException ex) {
            await Alert.ShowFromException(ex);
            ClosePopup(sender, e);
        }
    }

    private async void GoToHeadsetAccountSettings(object sender, EventArgs e) {
        // Without a SubPageContainer parent the button does nothing and the popup stays open.
        if (ParentContainer is not SubPageContainer parentContainer) {
            return;
        }
        isDisappearing = true;
        await Dismiss(SubPageTransition.SlideVertical);

        await parentContainer.PresentSubPage(new HeadsetAccountSubPage(), SubPageTransition.SlideVertical);
        App.AppManager.PopupsManager.IsPopupPresenting(false, Managers.PopupType.HeadsetAccountInvitation);
    }
}
