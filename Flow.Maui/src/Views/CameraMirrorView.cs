using Flow.Maui.Localization;

namespace Flow.Maui.Views;

/// <summary>
/// A live front-camera preview, used as a mirror while the user positions the headset. The preview
/// is drawn by the platform handler, which receives StartCamera and StopCamera as commands. Where
/// no handler draws a camera (no camera on the device), the view asks the user to allow camera
/// access instead.
/// </summary>
public class CameraMirrorView : ContentView
{
    public void StartCamera()
    {
        if (Handler?.PlatformView == null)
        {
            Content = new Label
            {
                Text = Lang.CameraMirrorView_CheckCameraPermissions_Allow_to_access_the_camera,
                Style = (Style)Application.Current!.Resources["TextLabelBlack"],
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)
            };
            return;
        }

        Handler.Invoke(nameof(StartCamera));
    }

    public void StopCamera()
    {
        Handler?.Invoke(nameof(StopCamera));
    }

    public void DisconnectHandler()
    {
        Handler?.DisconnectHandler();
    }
}
