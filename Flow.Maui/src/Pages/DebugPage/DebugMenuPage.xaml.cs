/*
 * Each button pushes a newly built debug page onto the navigation stack, and the active and sham
 * buttons share one scanning page that differs only in the mode passed. The firmware update page
 * is built before the check but is pushed only when the signed-in user's email passes the staff
 * test; otherwise an alert is shown in its place.
 */
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Services;
using Flow.Maui.Utils;

namespace Flow.Maui.Pages.DebugPage;

public partial class DebugMenuPage : BasePage
{
	public DebugMenuPage()
	{
		InitializeComponent();
	}

    private void CameraButton_Clicked(object sender, EventArgs e)
    {
        this.Navigation.PushAsync(new CameraDebugPage());
    }

    private void StimulateButton_Clicked(object sender, EventArgs e)
    {
        this.Navigation.PushAsync(new HeadsetScanningPage(HeadsetStimulationModes.Active));
    }

    private void ShamButton_Clicked(object sender, EventArgs e)
    {
        this.Navigation.PushAsync(new HeadsetScanningPage(HeadsetStimulationModes.Sham));
    }

    private void LocalNotificationButton_Clicked(object sender, EventArgs e)
    {
        this.Navigation.PushAsync(new NotificationDebugPage());
    }

    private async void FirmwareUpdateButton_Clicked(object sender, EventArgs e)
    {
        await PushPageIfFlowEmail(new FirmwareUpdatePage());
    }

    private async void VideoPlayerButton_Clicked(object sender, EventArgs e)
    {
        this.Navigation.PushAsync(new VideoDebugPage());
    }

    private async Task PushPageIfFlowEmail(Page page)
    {
        // A missing user or missing email makes the chain null, which fails the == true test and
        // leads to the alert.
        if (App.AppManager.UserManager.CurrentUser?.Email?.IsFlowEmailAddress() == true)
        {
            // This push is not awaited, so the method finishes without waiting for the page
            // transition.
            Navigation.PushAsync(page);
        }
        else
        {
            await Alert.Show(
                this,
                "Error",
                "You have to be logged in with an @calrelia or @examplestaff email address to access this page",
                Lang.Alert_ok);
        }
    }
}
