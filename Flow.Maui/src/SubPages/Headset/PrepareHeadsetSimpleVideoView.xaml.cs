/*
 * Shows one of three states in a square media area: a bundled instruction video, an error message
 * or a live camera mirror. Each switch fades the EmptyFrame overlay in, swaps what is visible
 * underneath, waits, then fades the overlay out, so the swap happens while covered. The camera
 * view is created on first use and kept; showing a video or the error stops it and detaches it.
 * OnRemoved releases the native player and camera handlers.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Views;
using Flow.Maui.Localization;
using Microsoft.AppCenter.Crashes;

namespace Flow.Maui.SubPages.Headset;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PrepareHeadsetSimpleVideoView : Grid
{
    private Views.CameraMirrorView cameraMirrorView;
    private const int VIDEO_FADE_TIME = 300;
    private const int VIDEO_INIT_TIME = 300;
    private const int CAMERA_INIT_TIME = 700;

    public string ErrorMessage
    {
        get => ErrorMessageLabel.Text;
        set => ErrorMessageLabel.Text = value;
    }

    public string ProgressText
    {
        get => ProgressLabel.Text;
        set => ProgressLabel.Text = value;
    }

    public readonly MediaSource TurnOnHeadsetVideo = MediaSource.FromResource("Videos/turn_on.mp4");
    public readonly MediaSource AttachPadsVideo = MediaSource.FromResource("Videos/mount_pads.mp4");
    public readonly MediaSource PutOnHeadsetVideo = MediaSource.FromResource("Videos/put_on_headset.mp4");

    public PrepareHeadsetSimpleVideoView()
    {
        InitializeComponent();

        // Keeps the video row square: its height follows the container's width on every size
        // change.
        Container.SizeChanged += (sender, args) =>
        {
            VideoPlayerRow.Height = Container.Width;
        };
    }

    public async Task ShowVideo(MediaSource videoSource)
    {
        await EmptyFrame.FadeTo(1, VIDEO_FADE_TIME, Easing.CubicIn);
        
        ErrorMessageFrame.IsVisible = false;
        VideoPlayer.Source = videoSource;
        VideoPlayer.IsVisible = true;
        // The scanning spinner appears only with the turn-on video.
        ScanningSpinnerFrame.IsVisible = videoSource == TurnOnHeadsetVideo;

        // The camera stops halfway through the wait, while the overlay still covers it; the two
        // halves add up to VIDEO_INIT_TIME (150 ms plus 150 ms).
        await Task.Delay(VIDEO_INIT_TIME / 2);
        HideCameraMirror();
        await Task.Delay(VIDEO_INIT_TIME / 2);
        await EmptyFrame.FadeTo(0, VIDEO_FADE_TIME, Easing.CubicIn);
    }

    public async Task ShowErrorMessage()
    {
        await EmptyFrame.FadeTo(1, VIDEO_FADE_TIME, Easing.CubicIn);
        
        VideoPlayer.IsVisible = false;
        ErrorMessageFrame.IsVisible = true;

        await Task.Delay(VIDEO_INIT_TIME / 2);
        HideCameraMirror();
        await Task.Delay(VIDEO_INIT_TIME / 2);
        await EmptyFrame.FadeTo(0, VIDEO_FADE_TIME, Easing.CubicIn);
    }

    public async Task ShowCameraMirror()
    {
        await EmptyFrame.FadeTo(1, VIDEO_FADE_TIME, Easing.CubicIn);
        
        VideoPlayer.IsVisible = false;
        ErrorMessageFrame.IsVisible = false;
            
        if (cameraMirrorView == null)
        {
            cameraMirrorView = new Views.CameraMirrorView()
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = Container.Width
            };
        }

        try
        {
            // The last child is treated as the overlay, so inserting at its index puts the camera
            // just below it. Removing first keeps repeated calls from adding the view twice.
            var emptyFrameIndex = Container.Children.IndexOf(Container.Children.LastOrDefault());
            Container.Children.Remove(cameraMirrorView);
            Container.Children.Insert(emptyFrameIndex, cameraMirrorView);
            cameraMirrorView.StartCamera();
        }
        catch (System.InvalidOperationException e)
        {
            // A failure here is reported, and the overlay still fades out afterwards.
            Crashes.TrackError(e);
        }

        // Gives the camera 700 ms to start before the overlay fades out.
        await Task.Delay(CAMERA_INIT_TIME);

        await EmptyFrame.FadeTo(0, VIDEO_FADE_TIME, Easing.CubicIn);
    }

    public void HideCameraMirror()
    {
        if (cameraMirrorView != null)
        {
            cameraMirrorView?.StopCamera();
            Container?.Children?.Remove(cameraMirrorView);
        }
    }

    public void OnRemoved()
    {
        HideCameraMirror();
        // Frees the native player and camera resources when the view leaves the page.
        VideoPlayer.Handler?.DisconnectHandler();
        cameraMirrorView?.DisconnectHandler();
    }
}
