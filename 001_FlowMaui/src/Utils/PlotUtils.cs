using Flow.Maui.Localization;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Flow.Maui.Utils;

public static class PlotUtils
{
    const double LabelsTextSize = 12;
    static readonly SKColor SeparatorsColor = new SKColor(0xE6, 0xE6, 0xE6);

    /// <summary>The x axis of the app's date plots; callers set its labeler and label colour.</summary>
    public static Axis CreateXAxis() => CreateAxis();

    /// <summary>The y axis of the app's plots; callers set its range, step and label colour.</summary>
    public static Axis CreateYAxis() => CreateAxis();

    static Axis CreateAxis()
    {
        return new Axis
        {
            TextSize = LabelsTextSize,
            SeparatorsPaint = new SolidColorPaint(SeparatorsColor) { StrokeThickness = 1 },
        };
    }

    /// <summary>
    /// Formats an x value in ticks for the visible span, matching the plots' separators: days
    /// ("Mar 04") under about a month, months ("Mar") under two years, else years ("2024").
    /// </summary>
    public static string FormatDateLabel(this double value, TimeSpan visibleTimeSpan)
    {
        if (value < DateTime.MinValue.Ticks || value > DateTime.MaxValue.Ticks)
            return "";

        string format = visibleTimeSpan.TotalDays < 30.4375 + 1 ? "MMM dd" : visibleTimeSpan.TotalDays < 30.4375 * 24 ? "MMM" : "yyyy";
        return new DateTime((long)value).ToString(format, LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
    }
}
