/*
 * Takes an activation code from the user. The send button is enabled once the code reaches the
 * minimum length. Sending registers the upper-cased code as licence owner, reloads the cached
 * licence response and closes the page. A not-found code with attempts left shows the invalid-code
 * notice instead, and the resend button opens a separate page given this one.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Licensing;

/// <summary>
/// The headset account page of a user without a licence: it activates one with a code, like
/// ActivateHeadsetSubPage, and advertises the headset.
/// </summary>
public partial class InactiveHeadsetAccountSubPage : ActivateHeadsetBaseSubPage
{
    /// <summary>
    /// Set while a registration is in flight, so repeated taps are ignored; it is cleared in
    /// finally whatever the outcome.
    /// </summary>
    bool isRegisteringLicense;

    public override bool ShowActivationCodeResentInfo
    {
        get => ActivationCodeResentFrame.IsVisible;
        set => ActivationCodeResentFrame.IsVisible = value;
    }

    public override string ActivationCodeResentToEmail
    {
        get => EmailResentToLabel.Text;
        // Reading returns the formatted label text, not the address that was set.
        set => EmailResentToLabel.Text = string.Format(Lang.ActivateHeadsetPage_EmailResent, value);
    }

    public InactiveHeadsetAccountSubPage()
    {
        InitializeComponent();

        Title = Lang.InactiveHeadsetAccountPage_Title;
        ShowToolbarBackButton = true;
        SendButton.IsEnabled = false;

        AdjustBottomMarginWhenKeyboardOpeniOS = true;
    }

    void ActivationCodeEntry_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Uses the minimum length shared with ActivateHeadsetSubPage.
        SendButton.IsEnabled = ActivationCodeEntry.Text.Length >= ActivateHeadsetSubPage.ACTIVATION_CODE_MIN_LENGTH;
    }

    async void SendButton_Clicked(object? sender, EventArgs e)
    {
        if (isRegisteringLicense) return;
        isRegisteringLicense = true;

        try
        {
            SendButton.IsActivityIndicatorVisible = true;
            await App.AppManager.MainApiClient.RegisterLicenseOwner(ActivationCodeEntry.Text.ToUpper());
            await App.AppManager.UserManager.MainLicenseResponseCacher.LoadResponse();
            await Dismiss(SubPageTransition.SlideHorizontal);
        }
        catch (LicenseException ex) when (ex.ErrorCode == "not-found" && ex.ErrorMeta?.NumAttemptsRemaining > 0)
        {
            InvalidLicenseFrame.IsVisible = true;
            ActivationCodeResentFrame.IsVisible = false;
        }
        catch (ApiClientException ex)
        {
            await Alert.ShowFromException(ex);
        }
        finally
        {
            isRegisteringLicense = false;
            SendButton.IsActivityIndicatorVisible = false;
        }
    }

    async void ResendCodeButton_Clicked(object? sender, EventArgs e)
    {
        // Without a parent container there is nowhere to present the resend page, so the tap does
        // nothing.
        if (ParentContainer == null) return;
        await ParentContainer.PresentSubPage(new ResendActivationCodeSubPage(this), SubPageTransition.SlideHorizontal);
    }
}
