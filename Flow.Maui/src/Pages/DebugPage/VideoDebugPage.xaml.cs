/*
 * Plays each of the videos bundled with the app: one button per video sets it as the player's
 * source, and leaving the page stops the player.
 */
using CommunityToolkit.Maui.Views;
using Flow.Maui.Views;

namespace Flow.Maui.Pages.DebugPage;

public partial class VideoDebugPage : BasePage
{
    private static readonly string[] Videos =
    [
        "fix_hair.mp4",
        "clean.mp4",
        "turn_on.mp4",
        "prepare_pads.mp4",
        "mount_pads.mp4",
        "put_on_headset.mp4",
        "view_in_camera_no_ar.mp4"
    ];

    public VideoDebugPage()
    {
        InitializeComponent();

        foreach (var video in Videos)
        {
            var button = new LargeButton { Text = video };
            button.Clicked += (sender, e) => ShowVideo(video);
            VideoButtons.Children.Add(button);
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        VideoPlayer.Source = null;
    }

    private void ShowVideo(string video)
    {
        VideoLabel.Text = video;
        VideoPlayer.Source = MediaSource.FromResource("Videos/" + video);
    }
}
