/*
 * Drives a treatment progress screen by keeping a visible date window over a list of rating
 * results and passing that window to a rating plot, whose axis limits and separators are then
 * copied onto a stimulation plot. The constructor reads the results oldest first, fills the start,
 * latest and percentage-change labels, builds both plots, wires the commands and opens with the
 * whole history. Every window change goes through the FirstDateShown and LastDateShown setters,
 * which redraw the plots. Each change is then followed by UpdateProgressTimeSelector, which
 * refreshes the period label and the back and forward buttons. Period commands move the window's
 * start relative to its current end, while back and forward slide the window by its own length
 * between the first result and now.
 */
using Flow.Maui.Models;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Flow.Maui.ViewModels
{
    public class TreatmentProgressViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replaced in the full constructor by a plot built from the results; the initializer only
        /// serves the default constructor. This plot computes the axis limits that the stimulation
        /// plot copies.
        /// </summary>
        public MadrsPlotViewModel MadrsPlot { get; } = new MadrsPlotViewModel();
        /// <summary>
        /// Stays an empty default instance when no stimulation weeks are passed, so SyncXAxis
        /// always has a target.
        /// </summary>
        public StimulationPlotViewModel StimulationPlot { get; }  = new StimulationPlotViewModel();

        /// <summary>
        /// Set only in the constructor and raise no change event; the placeholder flags below are
        /// their negations, computed on each read.
        /// </summary>
        public bool ShowMadrsPlot { get; set; } = false;
        public bool ShowStimulationPlot { get; set; } = false;

        public bool ShowPlaceholderText => !ShowMadrsPlot;
        public bool ShowStimulationPlaceholderText => !ShowStimulationPlot;

        /// <summary>
        /// These labels and the difference icon and colour are filled only during construction, so
        /// they raise no change event. When the first and latest scores are equal, the difference
        /// values keep their empty or default contents.
        /// </summary>
        public string FirstScoreLabel { get; set; } = "";
        public string LastScoreLabel { get; set; } = "";
        public string FirstLastScoreDifferenceLabel { get; set; } = "";
        public string DifferenceIconSource { get; set; } = "";
        public Color DifferenceTextColour { get; set; }

        /// <summary>
        /// Date of the first and latest result, or both the construction time when there are none;
        /// GoBack never moves the window start earlier than firstDate.
        /// </summary>
        private DateTime firstDate;
        private DateTime lastDate;

        private DateTime firstDateShown;
        public DateTime FirstDateShown
        {
            get => firstDateShown;
            set
            {
                // The equality check stops an unchanged date from redrawing the plots. The redraw
                // pairs the new start with the current end, so setting both ends redraws twice,
                // the first time with the new start and the old end.
                if (firstDateShown != value)
                {
                    firstDateShown = value;
                    MadrsPlot.ShowRange(firstDateShown, lastDateShown);
                    // Must follow ShowRange, because it copies the limits and separators the
                    // rating plot has just computed, which keeps both x axes aligned.
                    StimulationPlot.SyncXAxis(MadrsPlot.XMinLimit, MadrsPlot.XMaxLimit, MadrsPlot.XSeparators);
                    OnPropertyChanged(nameof(FirstDateShown));
                }
            }
        }

        private DateTime lastDateShown;
        public DateTime LastDateShown
        {
            get => lastDateShown;
            set
            {
                if (lastDateShown != value)
                {
                    lastDateShown = value;
                    // Same redraw and axis sync as FirstDateShown, this time pairing the current
                    // start with the new end.
                    MadrsPlot.ShowRange(firstDateShown, lastDateShown);
                    StimulationPlot.SyncXAxis(MadrsPlot.XMinLimit, MadrsPlot.XMaxLimit, MadrsPlot.XSeparators);
                    OnPropertyChanged(nameof(LastDateShown));
                }
            }
        }

        /// <summary>
        /// The four period flags mark the selected period button; ShowMonths and ShowAll set all
        /// four so exactly one is true. All starts out selected to match the ShowAll call in the
        /// constructor.
        /// </summary>
        private bool is1MonthSelected = false;
        public bool Is1MonthSelected
        {
            get => is1MonthSelected;
            set
            {
                if (is1MonthSelected != value)
                {
                    is1MonthSelected = value;
                    OnPropertyChanged(nameof(Is1MonthSelected));
                }
            }
        }

        private bool is3MonthsSelected = false;
        public bool Is3MonthsSelected
        {
            get => is3MonthsSelected;
            set
            {
                if (is3MonthsSelected != value)
                {
                    is3MonthsSelected = value;
                    OnPropertyChanged(nameof(Is3MonthsSelected));
                }
            }
        }

        private bool is6MonthsSelected = false;
        public bool Is6MonthsSelected
        {
            get => is6MonthsSelected;
            set
            {
                if (is6MonthsSelected != value)
                {
                    is6MonthsSelected = value;
                    OnPropertyChanged(nameof(Is6MonthsSelected));
                }
            }
        }

        private bool isAllSelected = true;
        public bool IsAllSelected
        {
            get => isAllSelected;
            set
            {
                if (isAllSelected != value)
                {
                    isAllSelected = value;
                    OnPropertyChanged(nameof(IsAllSelected));
                }
            }
        }

        private string periodShown = "";
        public string PeriodShown
        {
            get => periodShown;
            set
            {
                if (periodShown != value)
                {
                    periodShown = value;
                    OnPropertyChanged(nameof(PeriodShown));
                }
            }
        }

        /// <summary>
        /// Raises a change event on every set, even when the value is unchanged.
        /// </summary>
        private bool isBackwardButtonVisible = true;
        public bool IsBackwardButtonVisible
        {
            get => isBackwardButtonVisible;
            set
            {
                isBackwardButtonVisible = value;
                OnPropertyChanged(nameof(IsBackwardButtonVisible));
            }
        }

        private bool isForwardButtonVisible = true;
        public bool IsForwardButtonVisible
        {
            get => isForwardButtonVisible;
            set
            {
                isForwardButtonVisible = value;
                OnPropertyChanged(nameof(IsForwardButtonVisible));
            }
        }

        public ICommand Show1MonthCommand { get; set; }
        public ICommand Show3MonthsCommand { get; set; }
        public ICommand Show6MonthsCommand { get; set; }
        public ICommand ShowAllCommand { get; set; }
        public ICommand HelpCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ForwardCommand { get; set; }

        /// <summary>
        /// Used oldest first: First() gives the start date and score, and Last() gives the latest.
        /// The empty list applies only to the default constructor; the full constructor stores the
        /// caller's list.
        /// </summary>
        private readonly IList<MadrsResultModel> madrsResults = new List<MadrsResultModel>();
        private readonly SubPageContainer subPageContainer;

        /// <summary>
        /// Average month length, 365.25 / 12 days, so one month spans 30.4375 days and three months
        /// span 91.3125.
        /// </summary>
        private const double AVG_DAYS_IN_MONTH = 30.4375;

        /// <summary>
        /// Leaves the commands null and both plots as empty defaults; IsInitialized is false for
        /// such instances.
        /// </summary>
        public TreatmentProgressViewModel()
        {
            // Default constructor.
        }

        /// <summary>
        /// Order matters here: dates and labels come from the results, then the plots are built and
        /// the commands wired, and last ShowAll sets the window, which redraws both plots.
        /// </summary>
        public TreatmentProgressViewModel(IList<MadrsResultModel> madrsResults, IList<ProfileStimulationWeekModel> stimulationWeeks = null, SubPageContainer subPageContainer = null)
        {
            this.madrsResults = madrsResults;
            this.subPageContainer = subPageContainer;

            // With an empty list both dates fall back to now and the score labels show their
            // placeholders.
            if (madrsResults.Any())
            {
                firstDate = madrsResults.First().DatetimeLocal.DateTime;
                lastDate = madrsResults.Last().DatetimeLocal.DateTime;

                // With a single result, First() and Last() are the same object, so no latest-score
                // label is shown.
                ShowScoresAndDifference(madrsResults.First(), madrsResults.Last());
            }
            else
            {
                firstDate = DateTime.Now;
                lastDate = firstDate;
                ShowScoresPlaceholders();
            }

            MadrsPlot = new MadrsPlotViewModel(madrsResults);
            ShowMadrsPlot = madrsResults.Any();

            if (stimulationWeeks != null)
            {
                StimulationPlot = new StimulationPlotViewModel(stimulationWeeks);
            }

            // Null weeks count as no data, so the stimulation placeholder shows.
            ShowStimulationPlot = stimulationWeeks != null ? stimulationWeeks.Any() : false;
            
            Show1MonthCommand = new Command(() => ShowMonths(1));
            Show3MonthsCommand = new Command(() => ShowMonths(3));
            Show6MonthsCommand = new Command(() => ShowMonths(6));
            ShowAllCommand = new Command(ShowAll);
            HelpCommand = new Command(ShowHelp, CanShowHelp);
            BackCommand = new Command(GoBack);
            ForwardCommand = new Command(GoForward);

            // Written to the field so the plots are not redrawn against a still-default start;
            // ShowAll then sets both ends through the properties.
            lastDateShown = DateTime.Now;

            ShowAll();
        }

        public bool IsInitialized => subPageContainer != null; // Values not initialized when using the default constructor

        /// <summary>
        /// Keeps the current end and moves the start back by the average month length times months;
        /// for example, three months ending now starts 91.3125 days earlier. The start is not
        /// clamped to the first result.
        /// </summary>
        private void ShowMonths(int months)
        {
            IsAllSelected = false;
            Is1MonthSelected = months == 1;
            Is3MonthsSelected = months == 3;
            Is6MonthsSelected = months == 6;

            FirstDateShown = lastDateShown - TimeSpan.FromDays(AVG_DAYS_IN_MONTH * months);

            UpdateProgressTimeSelector();
        }

        private void ShowAll()
        {
            Is1MonthSelected = false;
            Is3MonthsSelected = false;
            Is6MonthsSelected = false;
            IsAllSelected = true;

            var firstDate = madrsResults.Any() ? madrsResults.First().DatetimeLocal.DateTime : DateTime.Now;

            // At least show one week 
            if (DateTime.Now - firstDate < TimeSpan.FromDays(7))
            {
                // For example, a first result three days ago gives a start seven days ago, so the
                // window can begin before firstDate, and GoBack then does nothing.
                firstDate = DateTime.Now - TimeSpan.FromDays(7);
            }

            // Start is set before end, so the first redraw pairs the new start with the previous
            // end.
            FirstDateShown = firstDate;
            LastDateShown = DateTime.Now;

            UpdateProgressTimeSelector();
        }

        private bool canShowHelp = true;

        private bool CanShowHelp()
        {
            return canShowHelp;
        }

        /// <summary>
        /// canShowHelp is false while the popup is presented and is set back once the await
        /// completes; without a container, nothing is presented and the flag is restored at once.
        /// </summary>
        private async void ShowHelp()
        {
            canShowHelp = false;

            if (subPageContainer != null)
            {
                await subPageContainer.PresentSubPage(new SubPages.MadrsGraphHelpPopup(), SubPageTransition.SlideVertical);
            }

            canShowHelp = true;
        }

        private void ShowScoresAndDifference(MadrsResultModel firstMadrs, MadrsResultModel lastMadrs)
        {
            var firstScore = firstMadrs.TotalScore;
            var lastScore = lastMadrs.TotalScore;

            FirstScoreLabel = string.Format(Localization.Lang.MadrsView_StartScore, firstScore.ToString());
            LastScoreLabel = firstMadrs != lastMadrs ? string.Format(Localization.Lang.MadrsView_LastScore, lastScore.ToString()) : "";

            if (firstScore != lastScore)
            {
                // Percentage change relative to the start score, rounded: a start of 30 and a
                // latest score of 18 give (18/30 − 1) × 100 = −40. With a start of 0 the latest
                // score is scaled by 100 / 54 instead, so 27 gives 50, which avoids dividing by
                // zero.
                FirstLastScoreDifferenceLabel = firstScore != 0 ?
                    string.Format(Localization.Lang.MadrsView_ScoreDifference, Math.Round((((double)lastScore / (double)firstScore) - 1) * 100).ToString()) :
                    string.Format(Localization.Lang.MadrsView_ScoreDifference, Math.Round(100.0 * lastScore / 54)).ToString();

                // A drop gets the green down arrow; a rise gets the dark up arrow.
                if (lastScore - firstScore < 0)
                {
                    DifferenceIconSource = "arrow_down_green.png";
                    DifferenceTextColour = Utils.ResourceUtils.LoadColor("FlowGreenLightColor");
                }
                else
                {
                    DifferenceIconSource = "arrow_up_black.png";
                    DifferenceTextColour = Utils.ResourceUtils.LoadColor("FlowDefaultDarkTextColor");
                }
            }
        }

        private void ShowScoresPlaceholders()
        {
            // Formats each template with an empty value and trims the leftover whitespace.
            FirstScoreLabel = string.Format(Localization.Lang.MadrsView_StartScore, "").Trim();
            LastScoreLabel = string.Format(Localization.Lang.MadrsView_LastScore, "").Trim();
        }

        /// <summary>
        /// Slides the window back by its own length, clamped so it starts no earlier than
        /// firstDate, while keeping the length. For example, a 31-day window starting 10 days after
        /// firstDate becomes firstDate to firstDate + 31 days.
        /// </summary>
        private void GoBack()
        {
            // A window that already starts before the first result, which ShowAll's one-week
            // minimum can produce, is left unchanged.
            if (firstDateShown < firstDate)
            {
                return;
            }

            var timeSpanShown = lastDateShown - firstDateShown;
            if (firstDateShown - timeSpanShown < firstDate)
            {
                FirstDateShown = firstDate;
            }
            else
            {
                FirstDateShown -= timeSpanShown;
            }
            // The end is derived from the new start so the window keeps its length.
            LastDateShown = FirstDateShown + timeSpanShown;

            UpdateProgressTimeSelector();
        }

        /// <summary>
        /// Mirror of GoBack: slides forward by the window length, clamped so the end is no later
        /// than now, then derives the start from the new end. For example, a 30-day window ending
        /// 12 days ago becomes now − 30 days to now.
        /// </summary>
        private void GoForward()
        {
            if (lastDateShown > DateTime.Now)
            {
                return;
            }

            var timeSpanShown = lastDateShown - firstDateShown;
            if (lastDateShown + timeSpanShown > DateTime.Now)
            {
                LastDateShown = DateTime.Now;
            }
            else
            {
                LastDateShown += timeSpanShown;
            }
            FirstDateShown = lastDateShown - timeSpanShown;

            UpdateProgressTimeSelector();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Compares calendar days only: Back shows when the first result's day is before the
        /// window's first day, and Forward when the last result's day is after the window's last
        /// day; with no results both are hidden.
        /// </summary>
        private void UpdateTimeButtonVisibility()
        {
            if (!madrsResults.Any())
            {
                IsBackwardButtonVisible = false;
                IsForwardButtonVisible = false;
                return;
            }

            IsBackwardButtonVisible = madrsResults.First().DatetimeLocal.Date < FirstDateShown.Date;
            IsForwardButtonVisible = madrsResults.Last().DatetimeLocal.Date > LastDateShown.Date;
        }

        private void UpdateVisibleYearsText()
        {
            // For one month, the label names the month of the window's midpoint; a window starting
            // on the 20th has its midpoint about 15 days later, so it names the following month.
            if (Is1MonthSelected)
            {
                var middleDate = GetMiddleDate(firstDateShown, LastDateShown);

                PeriodShown = middleDate.ToString("MMM yyyy");
            }
            else if (firstDateShown.Year == lastDateShown.Year)
            {
                // Within one year only the end carries the year, in the form "MMM - MMM yyyy",
                // using the current culture's month abbreviations.
                PeriodShown = firstDateShown.ToString("MMM") + " - " + lastDateShown.ToString("MMM yyyy");
            }
            else if (firstDateShown != default(DateTime))
            {
                PeriodShown = firstDateShown.ToString("MMM yyyy") + " - " + lastDateShown.ToString("MMM yyyy");
            }
            else
            {
                // Falls back to the current month when the start is unset and the years differ.
                PeriodShown = DateTimeOffset.Now.ToString("MMM yyyy");
            }
        }

        /// <summary>
        /// Called after every window change; both steps read the window that was just set.
        /// </summary>
        private void UpdateProgressTimeSelector()
        {
            UpdateVisibleYearsText();
            UpdateTimeButtonVisibility();
        }

        private static DateTime GetMiddleDate(DateTime firstDate, DateTime lastDate)
        {
            // Adds half the span in fractional days, so the result can fall partway through a day.
            return firstDate.AddDays((lastDate - firstDate).TotalDays / 2);
        }
    }
}
