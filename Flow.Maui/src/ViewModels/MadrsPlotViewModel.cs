/*
 * Turns a list of questionnaire results into chart state for a LiveCharts view: the axes, one line
 * series per filter (total plus each question), and a pair of circle visuals marking each line's
 * last point. The constructor builds every series once and keys it by filter in a dictionary.
 * Filter changes only choose which of those series go into Series, switch the y-axis range and
 * resize the end dots; the data is never rebuilt. ShowRange sets the visible date window. That
 * window drives the x-axis limits, the date gridlines, the label format and whether per-point dots
 * are drawn.
 */
using Flow.Maui.Models;
using Flow.Maui.Utils;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Flow.Maui.ViewModels;


public class MadrsPlotViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Taken from the first and last items of the list in the order given. They are used only as
    /// the visible span before ShowRange sets x-axis limits.
    /// </summary>
    private readonly DateTime firstDate;
    private readonly DateTime lastDate;

    /// <summary>
    /// Set by UpdateYAxisRange and read by UpdateEndDots to decide whether to wait before showing
    /// dots again.
    /// </summary>
    private bool hasYAxisRangeChanged;

    /// <summary>
    /// The total range runs from -4 to 58 with steps of at least 10, and the per-question range
    /// from -0.48 to 6.9 with steps of 1. UpdateYAxisRange switches between these pairs.
    /// </summary>
    private const int MIN_Y_VALUE_TOTAL = -4;
    private const int MAX_Y_VALUE_TOTAL = 58;
    private const int Y_STEP_TOTAL = 10;
    private const double MIN_Y_VALUE_QUESTION = -0.48;
    private const double MAX_Y_VALUE_QUESTION = 6.9;
    private const int Y_STEP_QUESTION = 1;
    private const int LINE_THICKNESS = 2;
    private const int LINE_SMOOTHNESS = 0;
    private const int SCORE_DOT_SIZE = 6;
    private const int SCORE_DOT_OUTLINE_THICKNESS = 2;
    /// <summary>
    /// Pixel sizes. The outer circle, at 33% alpha, sits behind the smaller solid inner one.
    /// </summary>
    private const int END_DOT_INNER_SIZE = 12;
    private const int END_DOT_OUTER_SIZE = 26;
    private const float END_DOT_OUTER_ALPHA = 0.33f;

    public event PropertyChangedEventHandler? PropertyChanged;



    /// <summary>
    /// These read the axis limits last set by ShowRange and return 0 while a limit is unset.
    /// </summary>
    public double XMinLimit => xAxis?.MinLimit ?? 0;
    public double XMaxLimit => xAxis?.MaxLimit ?? 0;
    public IEnumerable<double> XSeparators => xAxis?.CustomSeparators ?? [];

    public MadrsFiltersViewModel Filters { get; } = new MadrsFiltersViewModel();

    /// <summary>
    /// The constructor replaces this placeholder with the total line alone.
    /// </summary>
    public List<ISeries> Series { get; set; } = new List<ISeries> { new LineSeries<DateTimePoint>() };

    public List<Axis> XAxis { get; set; } = new List<Axis> { new Axis() };

    public List<Axis> YAxis { get; set; } = new List<Axis> { new Axis() };

    public List<ChartElement> VisualElements { get; set; } = [];

    public Margin DrawMargin { get; set; } = new Margin(0, 0, 25, 15);

    /// <summary>
    /// Series holds references to these same objects, so changes made through this dictionary apply
    /// to the displayed lines.
    /// </summary>
    private readonly Dictionary<MadrsFiltersViewModel.Filter, LineSeries<DateTimePoint>> questionScoreLines = [];
    /// <summary>
    /// Item1 is the outer translucent circle and Item2 the inner solid one.
    /// </summary>
    private readonly Dictionary<MadrsFiltersViewModel.Filter, Tuple<SVGVisual, SVGVisual>> endDots = [];
    /// <summary>
    /// Replaced by the axes built in SetXAxisStyle and SetYAxisStyle. Those same instances go into
    /// XAxis and YAxis, so later limit changes reach the chart.
    /// </summary>
    private Axis xAxis = new Axis();
    private Axis yAxis = new Axis();

    //  Parameterless constructor is only here to allow xaml to be initialized
    public MadrsPlotViewModel()
    {
    }

    /// <summary>
    /// The order matters: lines must exist before they are styled, before Series picks the total
    /// line, and before AddEndDots reads each line's last point. With no results both dates are
    /// now, so the visible span is zero until ShowRange runs.
    /// </summary>
    public MadrsPlotViewModel(IList<MadrsResultModel> madrsResults)
    {
        if (madrsResults.Any())
        {
            firstDate = madrsResults.First().DatetimeLocal.DateTime;
            lastDate = madrsResults.Last().DatetimeLocal.DateTime;
        }
        else
        {
            firstDate = DateTime.Now;
            lastDate = firstDate;
        }

        CreateGraphLines(madrsResults);
        SetLineStyles();
        SetXAxisStyle();
        SetYAxisStyle();

        Series = [questionScoreLines[MadrsFiltersViewModel.Filter.Total]];

        AddEndDots();

        XAxis = [xAxis];
        YAxis = [yAxis];

        // Subscribing last means the handler can only run once every series, axis and dot exists.
        Filters.FiltersChanged += Filters_FiltersChanged;
    }

    private void CreateGraphLines(IList<MadrsResultModel> madrsResults)
    {
        questionScoreLines.Clear();
        foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
        {
            var series = CreateGraphLine(madrsResults, filter);
            questionScoreLines[filter] = series;
        }
    }

    /// <summary>
    /// Results whose score is null for this filter add no point, so the line joins the neighbouring
    /// results directly.
    /// </summary>
    private LineSeries<DateTimePoint> CreateGraphLine(IList<MadrsResultModel> madrsResults,
        MadrsFiltersViewModel.Filter filter)
    {
        List<DateTimePoint> scoreValues = [];
        foreach (var madrsResult in madrsResults)
        {
            int? score = GetScore(madrsResult, filter);
            if (score != null)
            {
                scoreValues.Add(new DateTimePoint(madrsResult.DatetimeLocal.DateTime, score));
            }
        }

        return new LineSeries<DateTimePoint>
        {
            Values = new System.Collections.ObjectModel.ObservableCollection<DateTimePoint>(scoreValues),
            LineSmoothness = LINE_SMOOTHNESS,
        };
    }

    private int? GetScore(MadrsResultModel madrsResult, MadrsFiltersViewModel.Filter filter)
    {
        if (filter == MadrsFiltersViewModel.Filter.Total)
        {
            return madrsResult.TotalScore;
        }
        else
        {
            // A question filter maps to Scores by its enum value minus one, so a filter with value
            // 3 reads Scores[2]. An index past the end of the array gives null, which drops the
            // point.
            int questionIndex = (int)filter - 1;
            return madrsResult.Scores.Length <= questionIndex ? null : madrsResult.Scores[questionIndex];
        }
    }

    private void SetLineStyles()
    {
        var backgroundColor = ResourceUtils.LoadColor("DefaultBackgroundColorLight").ToSkiaColor();

        foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
        {
            string colorResourceName = Filters.GetColor(filter);
            var color = ResourceUtils.LoadColor(colorResourceName).ToSkiaColor();

            // With no fill there is no area under the line. Points are drawn as rings:
            // background-coloured fill, line-coloured outline. GeometrySize 0 hides them until
            // UpdateLinesGeometry sizes them.
            questionScoreLines[filter].Fill = null;
            questionScoreLines[filter].Stroke = new SolidColorPaint(color) { StrokeThickness = LINE_THICKNESS };
            questionScoreLines[filter].GeometryFill = new SolidColorPaint(backgroundColor);
            questionScoreLines[filter].GeometrySize = 0;
            questionScoreLines[filter].GeometryStroke = new SolidColorPaint(color)
            {
                StrokeThickness = SCORE_DOT_OUTLINE_THICKNESS
            };
        }
    }

    private void SetXAxisStyle()
    {
        xAxis = PlotUtils.CreateXAxis();
        // The labeler reads VisibleTimeSpan each time it formats a label, so the date format
        // follows the current range.
        xAxis.Labeler = DateLabelFormatter;

        var axesColor = ResourceUtils.LoadColor("TwilightGreyColor").ToSkiaColor();
        xAxis.LabelsPaint = new SolidColorPaint(axesColor);
    }

    private void SetYAxisStyle()
    {
        yAxis = PlotUtils.CreateYAxis();
        var axesColor = ResourceUtils.LoadColor("TwilightGreyColor").ToSkiaColor();
        yAxis.LabelsPaint = new SolidColorPaint(axesColor);
        // Starts with the total range, which matches the initial Series holding only the total
        // line.
        yAxis.MinLimit = MIN_Y_VALUE_TOTAL;
        yAxis.MaxLimit = MAX_Y_VALUE_TOTAL;
        yAxis.MinStep = Y_STEP_TOTAL;
    }

    private void Filters_FiltersChanged()
    {
        // The y range is updated first so that hasYAxisRangeChanged is current when UpdateEndDots
        // reads it.
        UpdateYAxisRange();
        UpdateScoreLines();
        UpdateEndDots();
    }

    private void UpdateYAxisRange()
    {
        // Only MaxLimit is compared. Switching modes moves it between 58 and 6.9, while staying in
        // one mode leaves a difference of 0. The 0.010 tolerance absorbs floating-point noise.
        // Before the first change, previous is the 58 set in SetYAxisStyle.
        double previous = yAxis.MaxLimit ?? 0;

        if (Filters.IsTotalFilterActive)
        {
            yAxis.MaxLimit = MAX_Y_VALUE_TOTAL;
            yAxis.MinLimit = MIN_Y_VALUE_TOTAL;
            yAxis.MinStep = Y_STEP_TOTAL;
        }
        else
        {
            yAxis.MaxLimit = MAX_Y_VALUE_QUESTION;
            yAxis.MinLimit = MIN_Y_VALUE_QUESTION;
            yAxis.MinStep = Y_STEP_QUESTION;
        }

        double current = yAxis.MaxLimit ?? 0;

        hasYAxisRangeChanged = Math.Abs(current - previous) > 0.010;
    }

    private void UpdateScoreLines()
    {
        // A new list is assigned rather than the old one edited. The active series are added in
        // AllFilters order.
        Series = new List<ISeries>();
        foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
        {
            if (Filters.ActiveFilters.GetValueOrDefault(filter))
            {
                Series.Add(questionScoreLines[filter]);
            }
        }

        OnPropertyChanged(nameof(Series));
    }

    public void ShowRange(DateTime startDate, DateTime endDate)
    {
        // Months are counted as days / 30.4375. For a 90-day range this gives about 2.96 months,
        // so the end margin is about 8.9 days and the start margin 1 day. When the total line has
        // exactly one point, the start margin grows to match the end margin.
        double monthCount = (endDate - startDate).TotalDays / 30.4375;

        TimeSpan startMargin = TimeSpan.FromDays(1);
        TimeSpan endMargin = TimeSpan.FromDays(monthCount * 3); // To fit potential entry after alignment to a grid line
        var totalScores = questionScoreLines[MadrsFiltersViewModel.Filter.Total].Values;
        if (totalScores?.Count() == 1)
        {
            startMargin = TimeSpan.FromDays(monthCount * 3);
        }

        xAxis.MinLimit = (startDate - startMargin).Ticks;
        xAxis.MaxLimit = (endDate + endMargin).Ticks;

        // Gridlines come from the unpadded dates, while VisibleTimeSpan, used by the next call and
        // by labels, now includes the margins.
        UpdateXAxisSeparators(startDate, endDate);
        UpdateLinesGeometry();
    }

    private TimeSpan VisibleTimeSpan
    {
        get
        {
            // Falls back to the data's date span until both axis limits are set. The limits are
            // tick counts, which DateTimePoint also uses for x.
            TimeSpan result = lastDate - firstDate;
            if (xAxis.MinLimit != null && xAxis.MaxLimit != null)
            {
                result = new DateTime((long)xAxis.MaxLimit) - new DateTime((long)xAxis.MinLimit);
            }
            return result;
        }
    }

    private string DateLabelFormatter(double value)
    {
        return value.FormatDateLabel(VisibleTimeSpan);
    }

    private void UpdateXAxisSeparators(DateTime startDate, DateTime endDate)
    {
        List<DateTime> separatorDates = GetSeparatorDates(startDate, endDate);
        List<double> ticks = [];
        foreach (DateTime date in separatorDates)
        {
            ticks.Add((double)date.Ticks);
        }

        xAxis.CustomSeparators = ticks;
    }

    private void UpdateLinesGeometry()
    {
        foreach (LineSeries<DateTimePoint> series in questionScoreLines.Values)
        {
            // Dots of size 6 appear only when the padded visible span is under 365.25 days.
            series.GeometrySize = VisibleTimeSpan.TotalDays < 365.25 ? SCORE_DOT_SIZE : 0;
        }
    }

    /// <summary>
    /// Builds one dot pair per filter whose line has a point, placed at the line's last value in
    /// result order. UpdateEndDots then sizes each pair by the active filters.
    /// </summary>
    private void AddEndDots ()
    {
        VisualElements = new List<ChartElement>();

        foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
        {
            var point = questionScoreLines[filter].Values?.LastOrDefault();
            if (point != null)
            {
                AddEndDot(point, filter);
            }
        }

        UpdateEndDots();
    }

    private void AddEndDot(DateTimePoint point, MadrsFiltersViewModel.Filter filter)
    {
        string colorResourceName = Filters.GetColor(filter);

        var lighterColor = ResourceUtils.LoadColor(colorResourceName).WithAlpha(END_DOT_OUTER_ALPHA).ToSkiaColor();
        var darkerColor = ResourceUtils.LoadColor(colorResourceName).ToSkiaColor();

        // ChartValues places the circle at the data point: SecondaryValue is the x ticks and
        // PrimaryValue the score. The pixel Translate of half the size centres it, so the outer
        // circle of 26 shifts by -13,-13. ZIndex 10 keeps the inner circle above the outer.
        var outerDot = new SVGVisual
        {
            Path = SKPath.ParseSvgPathData(LiveChartsCore.Drawing.SVGPoints.Circle),
            X = point.Coordinate.SecondaryValue,
            Y = point.Coordinate.PrimaryValue,
            LocationUnit = MeasureUnit.ChartValues,
            Translate = new LiveChartsCore.Drawing.LvcPoint(-END_DOT_OUTER_SIZE / 2, -END_DOT_OUTER_SIZE / 2),
            Width = END_DOT_OUTER_SIZE,
            Height = END_DOT_OUTER_SIZE,
            SizeUnit = MeasureUnit.Pixels,
            Fill = new SolidColorPaint(lighterColor) { ZIndex = 0 },
        };

        var innerDot = new SVGVisual
        {
            Path = SKPath.ParseSvgPathData(LiveChartsCore.Drawing.SVGPoints.Circle),
            X = point.Coordinate.SecondaryValue,
            Y = point.Coordinate.PrimaryValue,
            LocationUnit = MeasureUnit.ChartValues,
            Translate = new LiveChartsCore.Drawing.LvcPoint(-END_DOT_INNER_SIZE / 2, -END_DOT_INNER_SIZE / 2),
            Width = END_DOT_INNER_SIZE,
            Height = END_DOT_INNER_SIZE,
            SizeUnit = MeasureUnit.Pixels,
            Fill = new SolidColorPaint(darkerColor) { ZIndex = 10 },
        };

        endDots[filter] = new Tuple<SVGVisual, SVGVisual>(outerDot, innerDot);

        VisualElements.Add(outerDot);
        VisualElements.Add(innerDot);
    }

    /// <summary>
    /// Inactive dots are hidden at once. When the y range switched, active dots are shown only
    /// after 150 ms, and then VisualElements is announced. Callers do not await this method, so
    /// after a delay the show step runs once the caller has already returned.
    /// </summary>
    private async Task UpdateEndDots()
    {
            foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
            {
                if (!Filters.ActiveFilters.GetValueOrDefault(filter) && endDots.TryGetValue(filter, out var hiddenDot))
                {
                    HideDot(hiddenDot);
                }
            }

            if (hasYAxisRangeChanged)
            {
                await Task.Delay(150);
            }

            foreach (MadrsFiltersViewModel.Filter filter in Filters.AllFilters)
            {
                if (Filters.ActiveFilters.GetValueOrDefault(filter) && endDots.TryGetValue(filter, out var shownDot))
                {
                    ShowDot(shownDot);
                }
            }

            OnPropertyChanged(nameof(VisualElements));
    }

    /// <summary>
    /// Restores the sizes that HideDot set to zero.
    /// </summary>
    private void ShowDot(Tuple<SVGVisual, SVGVisual> dot)
    {
        dot.Item1.Width = END_DOT_OUTER_SIZE;
        dot.Item1.Height = END_DOT_OUTER_SIZE;
        dot.Item2.Width = END_DOT_INNER_SIZE;
        dot.Item2.Height = END_DOT_INNER_SIZE;
    }

    private void HideDot(Tuple<SVGVisual, SVGVisual> dot)
    {
        // Make the dots "disappear", because it isn't possible to remove or disable them
        dot.Item1.Width = 0;
        dot.Item1.Height = 0;
        dot.Item2.Width = 0;
        dot.Item2.Height = 0;
    }

    private static List<DateTime> GetSeparatorDates(DateTime startDate, DateTime endDate)
    {
        TimeSpan visibleTimeSpan = endDate - startDate;
        // Spans under 31.4375 days get weekly lines and spans under 730.5 days (24 months) get
        // monthly lines; longer spans get yearly lines. For example, 200 days gives monthly lines.
        if (visibleTimeSpan.TotalDays < 30.4375 + 1)
        {
            return GetWeeklySeparatorDates(startDate, endDate);
        }
        else if (visibleTimeSpan.TotalDays < 30.4375 * 24)
        {
            return GetMonthlySeparatorDates(startDate, endDate);
        }
        else
        {
            return GetYearlySeparatorDates(startDate, endDate);
        }
    }

    /// <summary>
    /// Lines start at startDate itself, not on a fixed weekday, and endDate is excluded. For a
    /// 21-day span this gives start, +7 and +14.
    /// </summary>
    private static List<DateTime> GetWeeklySeparatorDates(DateTime startDate, DateTime endDate)
    {
        List<DateTime> separatorDates = [];
        DateTime current = startDate;
        while (current < endDate)
        {
            separatorDates.Add(current);
            current = current.AddDays(7);
        }
        return separatorDates;
    }

    private static List<DateTime> GetMonthlySeparatorDates(DateTime startDate, DateTime endDate)
    {
        const int separatorCount = 6;

        List<DateTime> separatorDates = [];

        double monthCount = (endDate - startDate).TotalDays / 30.4375;
        // This aims at no more than about six lines. For example, 10 months gives ceil(1.67) = 2,
        // so there is a line every second month. This branch only receives spans over 31 days, so
        // the step is at least 1 and the loop ends.
        int monthMultiple = (int)Math.Ceiling(monthCount / separatorCount);
        // Aligns to the 1st of the start month, which can fall before startDate.
        DateTime current = new DateTime(startDate.Year, startDate.Month, 1);
        while (current < endDate)
        {
            separatorDates.Add(current);
            current = current.AddMonths(monthMultiple);
        }
        return separatorDates;
    }

    private static List<DateTime> GetYearlySeparatorDates(DateTime startDate, DateTime endDate)
    {
        List<DateTime> separatorDates = [];
        // We're only interested in each January 1st.
        for (int year = startDate.Year; year <= endDate.Year; year++)
        {
            separatorDates.Add(new DateTime(year, 1, 1));
        }
        return separatorDates;
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // propertyName defaults to the caller's member name.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
