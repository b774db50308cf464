// Stand-in for the LiveChartsCore.SkiaSharpView.Maui package (not served here): the chart view the
// XAML places. It keeps its series, axes, visual elements and settings; there is no screen to draw
// on here, so GetImage draws them through LiveChartsCore's own SkiaSharp chart into an image.
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.Maui;

/// <summary>
/// Holds the chart's settings in bindable properties that have no change callbacks, so setting one
/// redraws nothing; only GetImage turns them into pixels, by copying them onto a new SkiaSharp
/// chart each time it is called.
/// </summary>
public class CartesianChart : ContentView
{
    public static readonly BindableProperty SeriesProperty =
        BindableProperty.Create(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart));

    public static readonly BindableProperty XAxesProperty =
        BindableProperty.Create(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

    public static readonly BindableProperty YAxesProperty =
        BindableProperty.Create(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

    public static readonly BindableProperty VisualElementsProperty =
        BindableProperty.Create(nameof(VisualElements), typeof(IEnumerable<ChartElement>), typeof(CartesianChart));

    public static readonly BindableProperty DrawMarginProperty =
        BindableProperty.Create(nameof(DrawMargin), typeof(Margin), typeof(CartesianChart));

    public static readonly BindableProperty TooltipPositionProperty =
        BindableProperty.Create(nameof(TooltipPosition), typeof(TooltipPosition), typeof(CartesianChart), TooltipPosition.Top);

    public static readonly BindableProperty ZoomModeProperty =
        BindableProperty.Create(nameof(ZoomMode), typeof(ZoomAndPanMode), typeof(CartesianChart), ZoomAndPanMode.None);

    public static readonly BindableProperty AnimationsSpeedProperty =
        BindableProperty.Create(nameof(AnimationsSpeed), typeof(TimeSpan), typeof(CartesianChart), TimeSpan.FromMilliseconds(800));

    public IEnumerable<ISeries>? Series
    {
        get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
        set => SetValue(SeriesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? XAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
        set => SetValue(XAxesProperty, value);
    }

    public IEnumerable<ICartesianAxis>? YAxes
    {
        get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
        set => SetValue(YAxesProperty, value);
    }

    public IEnumerable<ChartElement>? VisualElements
    {
        get => (IEnumerable<ChartElement>?)GetValue(VisualElementsProperty);
        set => SetValue(VisualElementsProperty, value);
    }

    /// <summary>Space around the plot area; null: measured from the axes.</summary>
    public Margin? DrawMargin
    {
        get => (Margin?)GetValue(DrawMarginProperty);
        set => SetValue(DrawMarginProperty, value);
    }

    public TooltipPosition TooltipPosition
    {
        get => (TooltipPosition)GetValue(TooltipPositionProperty);
        set => SetValue(TooltipPositionProperty, value);
    }

    public ZoomAndPanMode ZoomMode
    {
        get => (ZoomAndPanMode)GetValue(ZoomModeProperty);
        set => SetValue(ZoomModeProperty, value);
    }

    public TimeSpan AnimationsSpeed
    {
        get => (TimeSpan)GetValue(AnimationsSpeedProperty);
        set => SetValue(AnimationsSpeedProperty, value);
    }

    /// <summary>The chart as it stands, drawn at the view's size (or its requested size; 400 x 300
    /// when it has neither).</summary>
    public SKImage GetImage()
    {
        // Without a layout pass Width and Height stay unset, so the size comes from the size
        // requests, or from the fixed fallback sizes; a 250.3-unit width becomes 251 pixels.
        var chart = new SKCartesianChart
        {
            Width = Pixels(Width, WidthRequest, 400),
            Height = Pixels(Height, HeightRequest, 300),
            DrawMargin = DrawMargin,
            TooltipPosition = TooltipPosition,
            ZoomMode = ZoomMode,
            AnimationsSpeed = AnimationsSpeed,
        };
        if (BackgroundColor is { } color)
        {
            color.ToRgba(out var r, out var g, out var b, out var a);
            chart.Background = new SKColor(r, g, b, a);
        }
        if (Series != null)
            chart.Series = Series;
        if (XAxes != null)
            chart.XAxes = XAxes;
        if (YAxes != null)
            chart.YAxes = YAxes;
        if (VisualElements != null)
            chart.VisualElements = VisualElements;
        return chart.GetImage();
    }

    static int Pixels(double size, double request, int fallback) => (int)Math.Ceiling(size > 0 ? size : request > 0 ? request : fallback);
}
