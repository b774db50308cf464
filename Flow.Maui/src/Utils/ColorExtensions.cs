/*
 * Converts MAUI colours to hex text and to SkiaSharp colours for drawing.
 */
using SkiaSharp;

namespace Flow.Maui.Utils;

public static class ColorExtensions
{
    /// <summary>"#AARRGGBB" with alpha (the form SKColor.Parse reads), else "#RRGGBB".</summary>
    public static string? ToHexString(this Color? color, bool includeAlpha)
    {
        return color?.ToArgbHex(includeAlpha);
    }

    public static SKColor ToSkiaColor(this Color color)
    {
        // ToRgba gives 0–255 channels, e.g. opaque red gives 255, 0, 0, 255, in the order
        // SKColor's constructor takes.
        color.ToRgba(out byte red, out byte green, out byte blue, out byte alpha);
        return new SKColor(red, green, blue, alpha);
    }
}
