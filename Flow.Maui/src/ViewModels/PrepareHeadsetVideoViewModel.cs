/*
 * Plain property bag for one headset-preparation step: caption, text, video source, a flag, and
 * the view currently showing it.
 */
using CommunityToolkit.Maui.Views;
using Flow.Maui.Views;

namespace Flow.Maui.ViewModels;

public class PrepareHeadsetVideoViewModel
{
    public string Caption { get; set; }
    public string Text { get; set; }
    public MediaSource Video { get; set; }
    public bool CameraAssistedHeadsetPositioning { get; set; }
    public PrepareHeadsetVideoView CurrentView { get; set; }
}
