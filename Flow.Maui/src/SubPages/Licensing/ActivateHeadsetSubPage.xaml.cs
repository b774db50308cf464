/*
 * Lets the user type an activation code and register a license owner with the backend. The send
 * button is enabled only once the code reaches the minimum length. Sending uppercases the code,
 * calls the API and shows a modal progress page, then dismisses this sub page on success. License
 * errors either show an inline frame here so the user can retry, or show an alert and dismiss back
 * past the prepare-headset pages. The resend button opens a resend sub page that is given this
 * instance, and the overridden properties expose the resent-info frame and label.
 */
using Flow.Maui.Api;
using Flow.Maui.Pages;
using Flow.Maui.Services;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ActivateHeadsetSubPage : ActivateHeadsetBaseSubPage
{
  /// <summary>
  /// Gates both the send button's enabled state and the Completed handler.
  /// </summary>
  public const int ACTIVATION_CODE_MIN_LENGTH = 6;

  /// <summary>
  /// Blocks re-entry while a registration is in flight; it is reset in the finally block.
  /// </summary>
  bool isRegisteringLicense;

  public static async Task ShowIfNotAlreadyShown(SubPageContainer subPageContainer)
  {
    // Compares exact types, so a null current sub page or any other type leads to presenting a new
    // page.
    if (subPageContainer.CurrentSubPage?.GetType() == typeof(ActivateHeadsetSubPage))
    {
      // Sub page already shown, so do nothing.
      return;
    }

    await subPageContainer.PresentSubPage(new ActivateHeadsetSubPage(), SubPageTransition.SlideHorizontal);
  }

  public override bool ShowActivationCodeResentInfo
  {
    get => ActivationCodeResentFrame.IsVisible;
    set => ActivationCodeResentFrame.IsVisible = value;
  }

  public override string ActivationCodeResentToEmail
  {
    get => EmailResentToLabel.Text;
    // The getter returns the formatted localized sentence, not the raw address that was set.
    set => EmailResentToLabel.Text = string.Format(Localization.Lang.ActivateHeadsetPage_EmailResent, value);
  }

  public ActivateHeadsetSubPage()
  {
    InitializeComponent();
    ShowToolbarBackButton = true;
    ShowToolbarStimulationButton = false;

    // Stays disabled until TextChanged sees enough characters.
    SendButton.IsEnabled = false;

    AdjustBottomMarginWhenKeyboardOpeniOS = true;
  }

  public override void OnAppearing()
  {
    // Scrolls up only when the resent notice is showing, so it is in view.
    if (ActivationCodeResentFrame.IsVisible)
    {
      ScrollToTop();
    }
  }

  void ScrollToTop()
  {
    // Not awaited; with animation off the view jumps straight to the top.
    ScrollView.ScrollToAsync(0, 0, false);
  }

  public override bool OnBackButton(bool nativeButton)
  {
    ParentContainer?.DismissPageTypes([
      typeof(Headset.PrepareHeadsetSequenceSubPage),
      typeof(Headset.PrepareHeadsetSimpleSubPage),
    ], SubPageTransition.None);
    return true;
  }

  void ActivationCodeEntry_TextChanged(object sender, TextChangedEventArgs e)
  {
    // For example, 5 characters leave the button disabled and 6 enable it.
    SendButton.IsEnabled = ActivationCodeEntry.Text.Length >= ACTIVATION_CODE_MIN_LENGTH;
  }

  void ActivationCodeEntry_Completed(object sender, EventArgs e)
  {
    if (ActivationCodeEntry.Text.Length >= ACTIVATION_CODE_MIN_LENGTH)
    {
      // The return key does not go through the button, so the same length check is repeated here.
      SendButton_Clicked(sender, e);
    }
  }

  async void SendButton_Clicked(object sender, EventArgs e)
  {
    if (isRegisteringLicense) return;
    isRegisteringLicense = true;

    // Created before the try so the finally block can dismiss it on every path.
    var connectionPage = new HeadsetConnectionPage();

    try
    {
      var activationCodeUppercase = ActivationCodeEntry.Text.ToUpper();
      // The request starts before the modal is pushed, so it runs while the progress page appears.
      var backendCallTask = App.AppManager.MainApiClient.RegisterLicenseOwner(activationCodeUppercase);

      // Show progress page.
      connectionPage.ShowProgressWithoutCancel(Localization.Lang.ConnectHeadset_VerifyingActivationCode);
      await Navigation.PushModalAsync(connectionPage);

      // WhenAll finishes only after both tasks, so success and errors alike surface no sooner than
      // two seconds.
      var timerTask = Task.Delay(TimeSpan.FromSeconds(2));
      await Task.WhenAll(backendCallTask, timerTask);

      connectionPage.ShowDone(Localization.Lang.ConnectHeadset_Done);

      // The sub page is removed beneath the modal, then the delay keeps "Done" visible before
      // finally dismisses the modal.
      ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
      await Task.Delay(TimeSpan.FromSeconds(2));
    }
    catch (LicenseException ex)
    {
      // Licensing exceptions we handle individually.
      if (ex.ErrorCode == "not-found" &&
        ex.ErrorMeta != null &&
        ex.ErrorMeta.NumAttemptsRemaining > 0)
      {
        // Show a normal "wrong code entered" error
        InvalidLicenseFrame.IsVisible = true;
        // Hiding the other frames keeps exactly one message visible.
        ActivationCodeAlreadyUsedFrame.IsVisible = false;
        ActivationCodeResentFrame.IsVisible = false;
        ScrollToTop();
      }
      else if (ex.ErrorCode == "not-found" &&
        ex.ErrorMeta != null)
      {
        // Show "too many attempts" error.
        await ShowTooManyAttemptsError(Localization.Lang.ActivateHeadsetError_TitleInvalidCode, ex.ErrorMeta.LocalAttemptsResetDatetime);
        // Reached when the code was not found and no attempts remain.
        DismissBackToHome(SubPageTransition.None);
      }
      else if (ex.ErrorCode == "user-not-allowed" &&
        ex.ErrorMeta != null)
      {
        // This is an unlikely situation where the user already received and attempted to activate the code,
        // and since then has gotten too many failed attempts (e.g. on a second device).
        // To handle this, show a special error.
        await ShowTooManyAttemptsError(Localization.Lang.ActivateHeadsetError_TitleCantActivate, ex.ErrorMeta.LocalAttemptsResetDatetime);
        DismissBackToHome(SubPageTransition.None);
      }
      else if (ex.ErrorCode == "license-expired")
      {
        // This means the license is expired and we have a special error message for that.
        await Alert.ShowAsyncSafe(Localization.Lang.ActivateHeadsetError_LicenseExpired, Localization.Lang.ActivateHeadsetError_TitleCantActivate, Localization.Lang.Alert_close);
        DismissBackToHome(SubPageTransition.None);
      }
      else if (ex.ErrorCode == "already-used")
      {
        // This means the code we received is already used.
        ActivationCodeAlreadyUsedFrame.IsVisible = true;
        InvalidLicenseFrame.IsVisible = false;
        ActivationCodeResentFrame.IsVisible = false;
        ScrollToTop();
      }
      else
      {
        // Unexpected license exception, so show a generic error.
        await Alert.ShowFromException(ex);
        DismissBackToHome(SubPageTransition.None);
      }
    }
    catch (ApiClientException ex)
    {
      // Non-license API failures dismiss only this sub page, leaving the prepare-headset pages in
      // place.
      await Alert.ShowFromException(ex);
      ParentContainer?.DismissCurrentSubPage(SubPageTransition.None);
    }
    finally
    {
      // On the inline-error paths the user stays on this page and can retry because the flag is
      // cleared here.
      isRegisteringLicense = false;
      await connectionPage.Dismiss();
    }
  }

  async Task ShowTooManyAttemptsError(string title, DateTimeOffset localAttemptsResetDatetime)
  {
    // Too many attempts, show error.
    var timeUntilRetry = localAttemptsResetDatetime - DateTimeOffset.Now;
    // Rounds up partial hours: a reset 90 minutes away gives 1.5, shown as 2.
    var hoursUntilRetry = (int)Math.Ceiling(timeUntilRetry.TotalHours);

    var message =
      string.Format(Localization.Lang.ActivateHeadsetError_TooManyAttempts, hoursUntilRetry) +
      Environment.NewLine +
      Environment.NewLine +
      Localization.Lang.ActivateHeadsetError_ContactSupport;

    await Alert.ShowAsyncSafe(message, title, Localization.Lang.Alert_close);
  }

  async void CancelButton_Clicked(object sender, EventArgs e)
  {
    await DismissBackToHome(SubPageTransition.SlideHorizontal);
  }

  async Task DismissBackToHome(SubPageTransition transition = SubPageTransition.SlideHorizontal)
  {
    // Read once so the same container is used for both dismiss calls.
    var parentContainer = ParentContainer;
    if (parentContainer == null) return;

    // The prepare-headset pages are removed first without animation, and then the current page is
    // dismissed with the requested transition.
    await parentContainer.DismissPageTypes([
      typeof(Headset.PrepareHeadsetSequenceSubPage),
      typeof(Headset.PrepareHeadsetSimpleSubPage),
    ], SubPageTransition.None);

    await parentContainer.DismissCurrentSubPage(transition);
  }

  async void ResendCodeButton_Clicked(object sender, EventArgs e)
  {
    if (ParentContainer == null) return;
    // Passes this instance so the resend page can reach the resent-info properties.
    await ParentContainer.PresentSubPage(new ResendActivationCodeSubPage(this), SubPageTransition.SlideHorizontal);
  }
}
