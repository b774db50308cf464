// Stand-in for the CommunityToolkit.Maui.MediaElement package (not served here): the video view
// and the source it plays. There is no video player on this machine; the view keeps what it is
// told to play and how.
using System.ComponentModel;
using System.Globalization;

namespace CommunityToolkit.Maui.Views;

/// <summary>A video; here only one packaged with the app (a resource path).</summary>
[TypeConverter(typeof(MediaSourceConverter))]
public class MediaSource
{
    MediaSource(string path)
    {
        Path = path;
    }

    public string Path { get; }

    public static MediaSource FromResource(string path) => new(path);

    public override string ToString() => MediaSourceConverter.ResourcePrefix + Path;
}

/// <summary>Turns XAML's <c>Source="embed://path"</c> into a resource source.</summary>
public class MediaSourceConverter : TypeConverter
{
    public const string ResourcePrefix = "embed://";

    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) =>
        value is string text && text.StartsWith(ResourcePrefix, StringComparison.Ordinal)
            ? MediaSource.FromResource(text[ResourcePrefix.Length..])
            : throw new NotSupportedException($"Cannot play \"{value}\": only {ResourcePrefix} sources are known here.");
}

/// <summary>
/// In this stub each property only stores its value: no handler loads or plays the Source.
/// </summary>
public class MediaElement : View
{
    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement));

    public static readonly BindableProperty ShouldShowPlaybackControlsProperty =
        BindableProperty.Create(nameof(ShouldShowPlaybackControls), typeof(bool), typeof(MediaElement), true);

    public static readonly BindableProperty ShouldAutoPlayProperty =
        BindableProperty.Create(nameof(ShouldAutoPlay), typeof(bool), typeof(MediaElement), false);

    public static readonly BindableProperty ShouldLoopPlaybackProperty =
        BindableProperty.Create(nameof(ShouldLoopPlayback), typeof(bool), typeof(MediaElement), false);

    public static readonly BindableProperty VolumeProperty =
        BindableProperty.Create(nameof(Volume), typeof(double), typeof(MediaElement), 1.0,
            validateValue: (_, value) => (double)value is >= 0 and <= 1);

    public MediaSource? Source
    {
        get => (MediaSource?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public bool ShouldShowPlaybackControls
    {
        get => (bool)GetValue(ShouldShowPlaybackControlsProperty);
        set => SetValue(ShouldShowPlaybackControlsProperty, value);
    }

    public bool ShouldAutoPlay
    {
        get => (bool)GetValue(ShouldAutoPlayProperty);
        set => SetValue(ShouldAutoPlayProperty, value);
    }

    public bool ShouldLoopPlayback
    {
        get => (bool)GetValue(ShouldLoopPlaybackProperty);
        set => SetValue(ShouldLoopPlaybackProperty, value);
    }

    /// <summary>From 0 (silent) to 1.</summary>
    public double Volume
    {
        get => (double)GetValue(VolumeProperty);
        set => SetValue(VolumeProperty, value);
    }
}
