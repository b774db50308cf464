/*
 * One step of the headset preparation: a square, muted, looping video with the step's caption and
 * text, or, for the camera-assisted step, a camera mirror in the video's place. The view registers
 * itself as the step view model's CurrentView when it receives it as binding context. Playing
 * gives the player the step's video (it starts on its own); stopping takes it away.
 */
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views;

public partial class PrepareHeadsetVideoView : ContentView
{
    public PrepareHeadsetVideoView()
    {
        InitializeComponent();

        SizeChanged += (sender, args) => VideoContainer.HeightRequest = Width;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is not PrepareHeadsetVideoViewModel viewModel)
            return;

        viewModel.CurrentView = this;
        VideoPlayer.IsVisible = !viewModel.CameraAssistedHeadsetPositioning;
        CameraMirror.IsVisible = viewModel.CameraAssistedHeadsetPositioning;
    }

    public Task PlayVideo()
    {
        if (CameraMirror.IsVisible)
        {
            CameraMirror.StartCamera();
        }
        else
        {
            VideoPlayer.Source = (BindingContext as PrepareHeadsetVideoViewModel)?.Video;
        }

        return Task.CompletedTask;
    }

    public void StopVideo()
    {
        VideoPlayer.Source = null;
        CameraMirror.StopCamera();
    }

    public void OnRemoved()
    {
        StopVideo();
        VideoPlayer.Handler?.DisconnectHandler();
        CameraMirror.DisconnectHandler();
    }
}
