/*
 * Plays a video in a web view and keeps a slider in step with it. The web view's started, paused
 * and ended events drive the play button image, a repeating timer that advances a local playback
 * counter, and the slider. Dragging the slider writes that counter back and seeks the video. When
 * the video ends, or the slider is dragged to its end, the page responds with null if a callback
 * is set, then dismisses itself.
 */
using Flow.Maui.Views;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages.ChatActivitySubPages;

public partial class YouTubeActivitySubPage : BaseChatActivitySubPage
{   
    private bool isVideoPlaying = false;
    private readonly Utils.Timer videoPlaybackTimer;
    /// <summary>
    /// Counted by timer ticks rather than read from the player, and overwritten by a slider drag.
    /// </summary>
    private double playbackTime = 0;
    
    public YouTubeActivitySubPage(string videoId)
    {
        InitializeComponent();
        
        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
        ToolbarColor = Colors.Black;
        ToolbarDividerColor = Colors.Black;
        UseLightToolbarButtons = true;
        UseBottomSafeAreaiOS = true;
        
        // Each tick adds one to playbackTime and moves the slider to match.
        videoPlaybackTimer = new Utils.Timer(1000);
        videoPlaybackTimer.Elapsed += VideoPlaybackTimerElapsed;
        
        VideoWebView.VideoStarted += VideoWebView_VideoStarted;
        VideoWebView.VideoPaused += VideoWebView_VideoPaused;
        VideoWebView.VideoEnded += VideoWebView_VideoEnded;
        VideoWebView.LoadAndPlayVideo(videoId);
    }
    
    public override void OnDisappearing()
    {
        base.OnDisappearing();
        // The handlers are detached after pausing, so later player events no longer update this
        // page.
        VideoWebView.Pause();
        
        videoPlaybackTimer.Elapsed -= VideoPlaybackTimerElapsed;
        VideoWebView.VideoStarted -= VideoWebView_VideoStarted;
        VideoWebView.VideoPaused -= VideoWebView_VideoPaused;
        VideoWebView.VideoEnded -= VideoWebView_VideoEnded;
    }
    
    private void VideoPlaybackTimerElapsed(object? sender, EventArgs e)
    {
        playbackTime++;
        VideoSlider.Value = playbackTime;
    }
    
    private async void VideoWebView_VideoStarted()
    {
        await VideoWebView.SetFontSize(3);
        // The slider maximum is the duration, so slider value and playbackTime share one scale.
        VideoSlider.Maximum = await VideoWebView.GetDuration();
        
        // The timer is started only when stopped, so a second start event after a resume doesn't
        // start it again.
        if (videoPlaybackTimer?.IsRunning == false)
        {
            videoPlaybackTimer?.Start();
        }
        
        PlayButtonImage.Source = "pause_white.png";
        VideoWebView.IsVisible = true;
        Spinner.IsVisible = false;
        PlayButton.IsEnabled = true;
        isVideoPlaying = true;
    }
    
    private void VideoWebView_VideoPaused()
    {
        isVideoPlaying = false;
        PlayButtonImage.Source = "play_rounded_white.png";
        videoPlaybackTimer?.Stop();
    }
    
    private async void VideoWebView_VideoEnded()
    {
        VideoWebView.IsVisible = false;
        videoPlaybackTimer?.Stop();
        
        // A response is sent only when a caller registered a callback.
        if (RespondCallback is not null)
        {
            Respond(null);
        }
        
        await Dismiss(SubPageTransition.SlideHorizontal);
    }
    
    private void PlayButton_Clicked(object? sender, EventArgs e)
    {
        if (isVideoPlaying)
        {
            VideoWebView.Pause();
        }
        else
        {
            VideoWebView.Play();
        }
    }
    
    private void VideoSlider_DragCompleted(object? sender, EventArgs eventArgs)
    {
        playbackTime = VideoSlider.Value;
        
        // Dragging to the end (for example, value 90 of maximum 90) ends the video as if it had
        // finished, instead of seeking.
        if (playbackTime >= VideoSlider.Maximum)
        {
            VideoWebView_VideoEnded();
            return;
        }
        
        VideoWebView.SeekTo(playbackTime);
    }
}
