/*
 * Builds a weekly chart with two overlapping column series per week: one for scheduled sessions
 * (completed plus missed) and one for completed sessions. When the visible range changes,
 * SyncXAxis copies the limits onto the x axis, keeps only the weeks starting inside that range,
 * refits the y axis and republishes the localized completed count. The SetXAxisStyle and
 * SetYAxisStyle methods create the axis objects that SyncXAxis, SetYAxisMaxValue and
 * VisibleTimeSpan dereference, so they must run first. CreateBars must likewise run before
 * SetBarStyle.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace Flow.Maui.ViewModels
{
    public class StimulationPlotViewModel : INotifyPropertyChanged
    {
        private string completedSessionsText;

        private readonly IList<ProfileStimulationWeekModel> stimulationWeeks;

        private ColumnSeries<DateTimePoint> totalSessionsSeries;
        private ColumnSeries<DateTimePoint> completedSessionsSeries;
        private Axis xAxis;
        private Axis yAxis;
        private const double Y_PADDING = 0.5;
        private const double MIN_Y_VALUE = -0.5;
        private const double DEFAULT_MAX_Y_VALUE = 5.0;
        private const int Y_STEP = 1;
        private const double BAR_MAX_WIDTH = 14.0;
        private const double BAR_CORNER_RADIUS = 7.0;

        public event PropertyChangedEventHandler PropertyChanged;

        public string CompletedSessionsText
        {
            get => completedSessionsText;
            // Raises PropertyChanged only when the text actually differs, so repeated syncs over
            // the same range stay silent.
            private set
            {
                if (completedSessionsText != value)
                {
                    completedSessionsText = value;
                    OnPropertyChanged(nameof(CompletedSessionsText));
                }
            }
        }
        /// <summary>
        /// These properties raise no change notification, so reassigning them after binding is not
        /// announced.
        /// </summary>
        public ISeries[] Series { get; set; }
        public List<Axis> XAxis { get; set; }
        public List<Axis> YAxis { get; set; }
        public double Width { get; set; }
        public Margin DrawMargin { get; set; }

        /// <summary>
        /// The parameterless form serves XAML and views without data: it builds the same chart
        /// over no weeks, so the axes exist for SyncXAxis.
        /// </summary>
        public StimulationPlotViewModel() : this(new List<ProfileStimulationWeekModel>())
        {
        }

        public StimulationPlotViewModel(IList<ProfileStimulationWeekModel> stimulationWeeks)
        {
            this.stimulationWeeks = stimulationWeeks;

            CreateBars(stimulationWeeks);
            SetBarStyle();
            SetXAxisStyle();
            SetYAxisStyle(GetMaxYValue(stimulationWeeks));

            Series = [totalSessionsSeries, completedSessionsSeries];
            XAxis = [xAxis];
            YAxis = [yAxis];
            // The same margin as the MADRS chart, so both x axes line up.
            DrawMargin = new Margin(0, 0, 25, 15);
        }

        /// <summary>
        /// The limits are DateTime ticks. Both ends are inclusive downstream, so a week starting
        /// exactly at maxLimit still counts.
        /// </summary>
        public void SyncXAxis(double minLimit, double maxLimit, IEnumerable<double> separators)
        {
            xAxis.MinLimit = minLimit;
            xAxis.MaxLimit = maxLimit;
            xAxis.CustomSeparators = separators;

            // The ticks build a DateTime with unspecified kind. Its implicit conversion to
            // DateTimeOffset treats it as local time before it is compared with
            // LocalWeekStartDate.
            CalculateCompletedSessions(
               new DateTime((long)minLimit),
               new DateTime((long)maxLimit)
           );
        }

        private void CalculateCompletedSessions(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            var weekList = GetWeeksInRange(startDate, endDate);
            // Refits the scale before summing, so the y axis and the text always describe the same
            // week list.
            SetYAxisMaxValue(GetMaxYValue(weekList));
            var total = 0;
            foreach (var week in weekList)
            {
                total += week.SessionsCompleted;
            }

            CompletedSessionsText = string.Format(Lang.ProgressSubPage_TotalSessionsCompleted, total);
        }

        private List<ProfileStimulationWeekModel> GetWeeksInRange(DateTimeOffset startDate, DateTimeOffset endDate)
        {
            // LocalWeekStartDate is nullable. A week with a null start compares false on both
            // sides and is never counted here, even though CreateBars still plots it.
            var weeks = stimulationWeeks.Where(week =>
                week.LocalWeekStartDate >= startDate &&
                week.LocalWeekStartDate <= endDate);

            return weeks.ToList();
        }

        private double GetMaxYValue(IEnumerable<ProfileStimulationWeekModel> weekModels)
        {
            // The floor of 5 keeps a sparse or empty range from collapsing the scale. For example,
            // weeks with 3+1 and 6+2 sessions give 8, while no weeks gives 5.
            var maxYValue = DEFAULT_MAX_Y_VALUE;
            foreach (var week in weekModels) 
            {
                // The tallest bar is the scheduled one, so the maximum uses completed plus missed.
                maxYValue = Math.Max(maxYValue, week.SessionsCompleted + week.SessionsMissed);
            }

            return maxYValue;
        }

        private void CreateBars(IEnumerable<ProfileStimulationWeekModel> weekModels)
        {
            List<DateTimePoint> totalSessions = new();
            List<DateTimePoint> completedSessions = new();

            foreach (var week in weekModels)
            {
                // A week without a start date is placed at the current time rather than dropped.
                var weekStart = week.LocalWeekStartDate?.DateTime ?? DateTime.Now;
                var sessionsScheduled = week.SessionsCompleted + week.SessionsMissed;

                totalSessions.Add(new(weekStart, sessionsScheduled));
                completedSessions.Add(new(weekStart, week.SessionsCompleted));
            }

            totalSessionsSeries = new ColumnSeries<DateTimePoint>
            {
                Values = new System.Collections.ObjectModel.ObservableCollection<DateTimePoint>(totalSessions),
                Rx = BAR_CORNER_RADIUS,
                Ry = BAR_CORNER_RADIUS
            };

            completedSessionsSeries = new ColumnSeries<DateTimePoint>
            {
                Values = new System.Collections.ObjectModel.ObservableCollection<DateTimePoint>(completedSessions),
                Rx = BAR_CORNER_RADIUS,
                Ry = BAR_CORNER_RADIUS
            };
        }

        private void SetBarStyle()
        {
            var barLightColor = SKColor.Parse("#FFEDC0");
            var barDarkColor = ResourceUtils.LoadColor("FlowYellowLightColor").ToSkiaColor();

            totalSessionsSeries.Fill = new SolidColorPaint(barLightColor);
            completedSessionsSeries.Fill = new SolidColorPaint(barDarkColor);

            // Both series sit at the same week positions. Ignoring bar position draws them
            // overlapping instead of side by side, so the completed bar reads as a fill of the
            // scheduled bar.
            totalSessionsSeries.IgnoresBarPosition = true;
            completedSessionsSeries.IgnoresBarPosition = true;

            totalSessionsSeries.Stroke = null;
            completedSessionsSeries.Stroke = null;

            totalSessionsSeries.MaxBarWidth = BAR_MAX_WIDTH;
            completedSessionsSeries.MaxBarWidth = BAR_MAX_WIDTH;
        }

        private void SetXAxisStyle()
        {
            xAxis = PlotUtils.CreateXAxis();
            xAxis.Labeler = DateLabelFormatter;
            
            var axisColor = ResourceUtils.LoadColor("TwilightGreyColor").ToSkiaColor();
            xAxis.LabelsPaint = new SolidColorPaint(axisColor);
        }

        private void SetYAxisMaxValue(double maxYValue)
        {
            // Adds half a step above the tallest bar, so with a maximum of 8 the limit becomes
            // 8.5.
            yAxis.MaxLimit = maxYValue + Y_PADDING;
        }

        private void SetYAxisStyle(double maxYValue)
        {
            yAxis = PlotUtils.CreateYAxis();
            var axisColor = ResourceUtils.LoadColor("TwilightGreyColor").ToSkiaColor();
            yAxis.LabelsPaint = new SolidColorPaint(axisColor);
            // The -0.5 minimum mirrors the top padding, so a zero value sits half a step above the
            // bottom edge.
            yAxis.MinLimit = MIN_Y_VALUE;
            SetYAxisMaxValue(maxYValue);
            yAxis.MinStep = Y_STEP;
            yAxis.LabelsAlignment = LiveChartsCore.Drawing.Align.Start;
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string DateLabelFormatter(double value)
        {
            return PlotUtils.FormatDateLabel(value, VisibleTimeSpan);
        }

        private TimeSpan VisibleTimeSpan
        {
            get
            {
                // Falls back to an average month (365.25 / 12 days) until both limits are set.
                // This lets labels format before the first SyncXAxis.
                var timeSpan = TimeSpan.FromDays(30.4375);
                if (xAxis.MinLimit != null && xAxis.MaxLimit != null)
                {
                    // Recomputed on every label call, so the date format follows the current zoom
                    // width.
                    timeSpan = new DateTime((long)xAxis.MaxLimit) - new DateTime((long)xAxis.MinLimit);
                }

                return timeSpan;
            }
        }
    }
}
