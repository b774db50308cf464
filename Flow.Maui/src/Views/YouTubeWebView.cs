using System.Globalization;
using System.Text.RegularExpressions;
using Flow.Maui.Utils;
using Newtonsoft.Json;

namespace Flow.Maui.Views;

public class YouTubeWebView : WebView
{
    private enum PlayerState
    {
        Unstarted,
        Ended,
        Playing,
        Paused,
        Buffering,
        Queued,
        Unknown,
    }

    public YouTubeWebView()
    {
        Navigating += VideoWebViewOnNavigating;
        Navigated += VideoWebViewOnNavigated;
        Loaded += VideoWebViewOnLoaded;
    }

    private void VideoWebViewOnNavigating(object sender, WebNavigatingEventArgs e)
    {
        var url = new Uri(e.Url);
        bool shouldLoad;
        switch (url.Scheme)
        {
            case "ytplayer":
                NotifyDelegateOfYouTubeCallbackUrl(url);
                shouldLoad = false;
                break;
            case "http":
            case "https":
                shouldLoad = HandleHttpNavigationToUrl(e.Url);
                break;
            default:
                shouldLoad = true;
                break;
        }

        e.Cancel = !shouldLoad;
    }

    protected override void OnHandlerChanged()
    {
#if ANDROID
        if (Handler?.PlatformView is Android.Webkit.WebView nativeWebView)
        {
            nativeWebView.Settings.MediaPlaybackRequiresUserGesture = false;
        }
#endif
    }

    private void VideoWebViewOnNavigated(object sender, WebNavigatedEventArgs e)
    {
    }

    private async void VideoWebViewOnLoaded(object sender, EventArgs e)
    {
    }

    public void LoadAndPlayVideo(string videoId)
    {
        if (!videoId.HasValue()) return;

        var playerParams = new Dictionary<string, object>
        {
            { "controls", 0 },
            { "playsinline", 1 },
            { "disablekb", 1 },
            { "autohide", 1 },
            { "modestbranding", 1 },
            { "cc_load_policy", 1 },
            { "cc_lang_pref", App.AppManager.Language },
            { "iv_load_policy", 3 },
            { "enablejsapi", 1 },
            { "showinfo", 0 },
            { "autoplay", 1 },
            { "rel", 0 },
        };

        var parameters = new Dictionary<string, object>
        {
            { "videoId", videoId },
            { "playerVars", playerParams },
        };

        LoadPlayer(parameters);
    }

    public async Task Play()
    {
        await EvaluateJavaScriptAsync("player.playVideo();");
    }

    public async Task Pause()
    {
        await EvaluateJavaScriptAsync("player.pauseVideo();");
    }

    public async Task SeekTo(double seekToSeconds)
    {
        await EvaluateJavaScriptAsync($"player.seekTo({seekToSeconds.ToString(CultureInfo.InvariantCulture)}, true);");
    }

    public async Task SetFontSize(int value)
    {
        await EvaluateJavaScriptAsync($"player.setOption('captions', 'fontSize', {value});");
    }

    public async Task<double> GetDuration()
    {
        var durationSeconds = await EvaluateJavaScriptAsync("player.getDuration();");

        try
        {
            return double.Parse(durationSeconds, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private async Task LoadPlayer(Dictionary<string, object> playerParams)
    {
        // player callbacks
        var playerCallbacks = new Dictionary<string, string>
        {
            { "onReady", "onReady" },
            { "onStateChange", "onStateChange" },
            { "onPlaybackQualityChange", "onPlaybackQualityChange" },
            { "onError", "onPlayerError" },
        };

        // Add the callbacks to the standard playerParams
        var defaultPlayerParams = new Dictionary<string, object>(playerParams)
        {
            { "events", playerCallbacks },
        };

        // player html data
        var embedHtmlTemplate = await ResourceUtils.LoadString("YTPlayerView-iframe-player.html");

        var jsonData = JsonConvert.SerializeObject(defaultPlayerParams);

        var embedHtml = embedHtmlTemplate.Replace("%%jsontemp%%", jsonData);

        Source = new HtmlWebViewSource
        {
            Html = embedHtml,
        };
    }

    private void NotifyDelegateOfYouTubeCallbackUrl(Uri url)
    {
        var action = url.Host;

        var data = url.Query;
        var args = new string[0];
        if (!string.IsNullOrEmpty(data))
        {
            args = data.Split('=');
        }

        switch (action)
        {
            case "onready":
                OnPlayerViewReady();
                break;
            case "onstatechange":
                OnPlayerStateChanged(GetPlayerStateFromString(args[1]));
                break;
            case "onerror":
                LogPlayerError(args[1]);
                break;
        }
    }

    private bool HandleHttpNavigationToUrl(string url)
    {
        var externalRegex = new Regex("^http(s)://(www.)youtube.com/embed/(.*)$", RegexOptions.IgnoreCase);
        return externalRegex.IsMatch(url);
    }

    private static PlayerState GetPlayerStateFromString(string stateString)
    {
        return stateString switch
        {
            "-1" => PlayerState.Unstarted,
            "0" => PlayerState.Ended,
            "1" => PlayerState.Playing,
            "2" => PlayerState.Paused,
            "3" => PlayerState.Buffering,
            "5" => PlayerState.Queued,
            _ => PlayerState.Unknown
        };
    }

    private void LogPlayerError(string errorString)
    {
        // https://developers.google.com/youtube/iframe_api_reference?hl=th#Events
        var errorMessage = errorString switch
        {
            "2" => "InvalidParamError",
            "5" => "Html5Error",
            "101" => "NotEmbeddableError",
            "100" => "VideoNotFoundError",
            "105" => "CannotFindVideoError",
            _ => "ErrorUnknown",
        };
    }

    private void OnPlayerViewReady()
    {
        _ = Play();
    }

    public event Action VideoStarted;
    public event Action VideoPaused;
    public event Action VideoEnded;

    private void OnPlayerStateChanged(PlayerState playerState)
    {
        switch (playerState)
        {
            case PlayerState.Playing:
                VideoStarted?.Invoke();
                break;
            case PlayerState.Paused:
                VideoPaused?.Invoke();
                break;
            case PlayerState.Ended:
                VideoEnded?.Invoke();
                break;
        }
    }
}
