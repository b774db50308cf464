/*
 * Shows a live camera preview only while the page is on screen: starts the camera on appearing,
 * then on leaving stops it and detaches the view.
 */
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.Pages.DebugPage;

public partial class CameraDebugPage : BasePage
{
	public CameraDebugPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();

        CameraView.StartCamera();
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        CameraView.StopCamera();
        CameraView.DisconnectHandler();
    }
}
