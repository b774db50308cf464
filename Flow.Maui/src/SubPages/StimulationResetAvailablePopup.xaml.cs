/*
 * Offers the user a reset of their stimulation schedule, or lets them skip it. Reset calls the
 * API, then dismisses this popup and shows the accepted popup in the same parent container. Skip
 * dismisses the overview alert on the server, clears the cached overview, dismisses the popup and
 * reports false to the popups manager for this popup type. The isDisappearing flag makes
 * OnDisappearing call Dismiss only when no button handler has already started a dismissal.
 */
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;

public partial class StimulationResetAvailablePopup : BaseSubPage
{
    private bool isDisappearing = false;

    public StimulationResetAvailablePopup()
    {
        InitializeComponent();

        BindingContext = this;

        AllowNativeBackButton = false;
        DimBackground = true;

        ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
    }

    public override void OnDisappearing()
    {
        // Handlers set the flag before their own Dismiss, so this path won't dismiss a second
        // time.
        if (!isDisappearing)
        {
            isDisappearing = true;
            base.OnDisappearing();

            _ = Dismiss();
        }
    }

    private async void ResetButton_Clicked(object sender, EventArgs e)
    {
        ResetButton.IsActivityIndicatorVisible = true;

        try
        {
            await App.AppManager.MainApiClient.ResetStimulationSchedule();
            SetUpSuccessPopup();
        }
        catch (Exception ex)
        {
            await Alert.ShowFromException(ex);
            // On failure the spinner is hidden and the label restored so the user can try again.
            ResetButton.IsActivityIndicatorVisible = false;
            ResetButton.Text = Lang.StimulationResetAvailableModal_Button_Reset;
        }
    }

    private async void SetUpSuccessPopup()
    {
        if (ParentContainer is null)
            return;

        // Held in a local so the accepted popup can still be presented after this one is
        // dismissed.
        var container = ParentContainer;

        isDisappearing = true;
        await Dismiss();

        await container.PresentSubPage(new StimulationResetAvailableAcceptedPopup());
    }

    private async void SkipButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            string overviewItemType = "stimulation-reset-available-alert";
            await App.AppManager.MainApiClient.DismissOverviewItem(overviewItemType);
            // The home page reloads the overview when the popup closes: not the cached one with this alert.
            App.AppManager.UserManager.OverviewCacher.InvalidateCache();
        }
        catch (Exception ex)
        {
            await Alert.ShowFromException(ex);
        }
        finally
        {
            // Runs whether the API call succeeded or failed, so skipping always closes the popup.
            isDisappearing = true;
            await Dismiss();

            App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationResetAvailable);
        }
    }
}
