using Flow.Maui.Localization;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Flow.Maui.Utils;

public static class PlotUtils
{
    const double LabelsTextSize = 12;
    static readonly SKColor SeparatorsColor = new SKColor(0xE6, 0xE6, 0xE6);

    /// <summary>
    /// The x axis of the app's date plots; callers set its labeler and label colour. Its unit is a
    /// week, the width of the stimulation plot's weekly columns.
    /// </summary>
    public static Axis CreateXAxis()
    {
        Axis axis = CreateAxis();
        axis.UnitWidth = TimeSpan.FromDays(7).Ticks;
        return axis;
    }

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
    /// Formats an x value in ticks for the visible span, matching the plots' separators, which
    /// follow the span MadrsPlotViewModel.ShowRange gets: days ("Mar 04") under about a month,
    /// months ("Mar") under two years, else years ("2024"). The visible span adds ShowRange's
    /// margins to it: 3 days a month at the end and 1 day at the start, or 3 days a month with a
    /// single result. Days stay right on monthly separators, so they allow the larger margins.
    /// </summary>
    public static string FormatDateLabel(this double value, TimeSpan visibleTimeSpan)
    {
        if (value < DateTime.MinValue.Ticks || value > DateTime.MaxValue.Ticks)
            return "";

        const double month = 30.4375;
        double days = visibleTimeSpan.TotalDays;
        string format = days < (month + 1) * (1 + 6 / month) ? "MMM dd" : days < month * 24 * (1 + 3 / month) + 1 ? "MMM" : "yyyy";
        return new DateTime((long)value).ToString(format, LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
    }
}
