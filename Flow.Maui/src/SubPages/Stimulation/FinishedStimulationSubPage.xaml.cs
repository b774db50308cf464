/*
 * Shows the screen after a stimulation ends, loads when the next stimulation is allowed through
 * the shared NextStimulationCacher, and lets the user schedule the next one. The constructor
 * subscribes to the cacher's loaded and error events and then starts a load; OnRemoved
 * unsubscribes the same two handlers, so the pair must stay matched. When a response arrives, the
 * scheduling controls stay hidden if the earliest stimulation falls on today's day of the year;
 * otherwise they are shown with a day label, picker limits and a recommended time. On close, the
 * checkbox state becomes the stored reminder default and, when scheduling is visible and checked,
 * the picked local date and time is saved in UTC.
 */
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Stimulation;

public partial class FinishedStimulationSubPage : BaseSubPage
{
    /// <summary>
    /// One minute, used by GetScheduleLimits to move a minimum that is already past just into the
    /// future.
    /// </summary>
    private TimeSpan MinimumTimeSpan => new TimeSpan(0, 1, 0);
    
   
    public FinishedStimulationSubPage()
	{
		InitializeComponent();
        Title = "";
        ToolbarDividerColor = Colors.White;
		// Subscribing before UpdateNextStimulationUi starts the load means a response raised
		// during that call still reaches OnResponseLoaded.
		App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded += OnResponseLoaded;
		App.AppManager.UserManager.NextStimulationCacher.ResponseError += OnResponseError;
        
        UpdateNextStimulationUi();

        ShowToolbarBackButton = false;
        AllowNativeBackButton = false;
        ShowToolbarStimulationButton = false;
        

        if (App.AppManager.Headset.IsBatteryLow())
        {
            BatteryLowInfo.IsVisible = true;
            App.AppManager.TrackingManager.TrackBatteryLowInfoShown();
        }
    }
    
    public override void OnRemoved()
    {
        base.OnRemoved();

        // Without this the shared cacher would keep calling the handlers of a page that has been
        // removed.
        App.AppManager.UserManager.NextStimulationCacher.ResponseLoaded -= OnResponseLoaded;
        App.AppManager.UserManager.NextStimulationCacher.ResponseError -= OnResponseError;
    }

    /// <summary>
    /// The awaited load returns nothing used here; results arrive through OnResponseLoaded or
    /// OnResponseError, which hide the spinner shown here.
    /// </summary>
    private async void UpdateNextStimulationUi()
    {
        ActivityIndicator.IsVisible = true;
        ShowSchedulingUi(false);
        await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();
    }

    private void ShowSchedulingUi(bool isVisible)
    {
        DatePicker.IsVisible = isVisible;
        TimePicker.IsVisible = isVisible;
        if (isVisible)
        {
            // The row is only given a height when shown; hiding leaves its height unchanged.
            DateTimePickerRow.Height = 50;
        }
        NextStimulationPossible.IsVisible = isVisible;
        EnableNextStimulationScheduling.IsVisible = isVisible;
        DateTimePicker.IsVisible = isVisible;
    }

    private void EnableDateTimePickerUi(bool isEnabled)
    {
        DatePicker.IsEnabled = isEnabled;
        TimePicker.IsEnabled = isEnabled;
    }

    private bool IsSchedulingUiEnabled()
    {
        // The label's visibility stands for the response having allowed scheduling, since only
        // ShowSchedulingUi(true) makes it visible.
        return NextStimulationPossible.IsVisible && ScheduleNextStimulationCheckbox.IsChecked;
    }

    private void OnResponseLoaded(NextStimulationResponseModel nextStimulationResponse, bool? isUpdated)
    {
       
        // An explicit false leaves the spinner running and the UI untouched; null and true both go
        // on.
        if (isUpdated == false) return;
   
        ActivityIndicator.IsVisible = false;
        // Only the day of the year is compared, not the year; a match means the user may stimulate
        // again today, so nothing is offered for scheduling.
        if (nextStimulationResponse.LocalEarliestStimulation.DayOfYear == DateTime.Now.DayOfYear)
        {
            App.AppManager.TrackingManager.TrackDebugEvent("can-stimulate-again-today", new()
            {
                {"EarliestStimulation", nextStimulationResponse.LocalEarliestStimulation}
            });
            ShowSchedulingUi(false);
        }
        else
        {
            ScheduleNextStimulationCheckbox.IsChecked = App.AppManager.UserManager.CurrentUserSettings.StimulationReminderDefault;
            // Called explicitly so the pickers match the preset checkbox whether or not setting it
            // raised CheckedChanged.
            EnableDateTimePickerUi(ScheduleNextStimulationCheckbox.IsChecked);
            ShowSchedulingUi(true);
            SetNextStimulationLabel(nextStimulationResponse);
            SetDateAndTimeLimit(nextStimulationResponse);
          
        }
    }

    private void OnResponseError(ApiClientException exception)
    {
        ActivityIndicator.IsVisible = false;
        App.AppManager.TrackingManager.TrackError(exception, true);
    }

    private void SetNextStimulationLabel(NextStimulationResponseModel nextStimulationResponse)
    {
        DateTimeOffset scheduleTime;
        // A past earliest time falls back to now for the label and is reported to App Center
        // Crashes.
        if (nextStimulationResponse.LocalEarliestStimulation > DateTime.Now)
        {
            scheduleTime = nextStimulationResponse.LocalEarliestStimulation;
        }
        else
        {
            // should not be executed!
            scheduleTime = DateTimeOffset.Now;
            Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("LocalEarliestStimulation is in the past: $" + nextStimulationResponse.LocalEarliestStimulation));
        }
        var dayOfTheWeek = scheduleTime.GetNameOfTheDay();
        NextStimulationPossible.Text = string.Format(Lang.FinishedStimulationSubPage_NextStimulation, dayOfTheWeek);
    }


    private void SetDateAndTimeLimit(NextStimulationResponseModel nextStimulationResponse)
    {
        DateTimeLimits limits = GetScheduleLimits(nextStimulationResponse);
        DatePicker.MinimumDate = limits.MinDatetime.LocalDateTime;
        DatePicker.MaximumDate = limits.MaxDatetime.LocalDateTime;
        DatePicker.Date = limits.RecommendedDatetime.LocalDateTime;
        TimePicker.Time = limits.RecommendedDatetime.LocalDateTime.TimeOfDay;
    }
    
    /// <summary>
    /// Example: now is 10:00 on day D and earliest is D+1 08:00. Min is D+1 08:00 and max D+6
    /// 08:00. Recommended starts at D 09:30, which is before now, so it becomes D+1 09:30; that is
    /// neither past nor before earliest, so the loop stops. With earliest D+1 11:00 it would go on
    /// to D+2 09:30.
    /// </summary>
    private DateTimeLimits GetScheduleLimits(NextStimulationResponseModel nextStimulationResponse)
    {
        var timeInterval = new TimeSpan(0, 30, 0);
        var oneDayTimeSpan = new TimeSpan(1, 0, 0, 0);
        var fiveDaysTimeSpan = new TimeSpan(5, 0, 0, 0);

        DateTimeLimits limits = new();
        limits.MinDatetime = nextStimulationResponse.LocalEarliestStimulation;
        if (limits.MinDatetime < DateTimeOffset.Now)
        {
            limits.MinDatetime = DateTimeOffset.Now + MinimumTimeSpan;
        }
        // The maximum is taken from the earliest time even when the minimum was moved to now.
        limits.MaxDatetime = nextStimulationResponse.LocalEarliestStimulation + fiveDaysTimeSpan;
        limits.RecommendedDatetime = DateTimeOffset.Now - timeInterval;
        while (limits.RecommendedDatetime < DateTimeOffset.Now || limits.RecommendedDatetime < nextStimulationResponse.LocalEarliestStimulation)
        {
            limits.RecommendedDatetime += oneDayTimeSpan;
        }
        return limits;
    }
    
    private async void CloseButton_Clicked(object sender, EventArgs e)
    {
        // The checkbox is stored as the default even when scheduling was hidden.
        App.AppManager.UserManager.CurrentUserSettings.StimulationReminderDefault = ScheduleNextStimulationCheckbox.IsChecked;
        App.AppManager.UserManager.SaveUserSettings();
        if (IsSchedulingUiEnabled())
        {
            await App.AppManager.ScheduleManager.SaveNextStimulationScheduleItem(GetSelectedDateTimeUtc(),
                ScheduleNextStimulationCheckbox.IsChecked);
        }
        
        await Dismiss(SubPageTransition.SlideHorizontal);
    }
    
    private void ScheduleNextStimulationLabel_Clicked(object sender, EventArgs e)
    {
        // Toggling here raises CheckedChanged, which updates the pickers.
        ScheduleNextStimulationCheckbox.IsChecked = !ScheduleNextStimulationCheckbox.IsChecked;
    }

    private void ScheduleNextStimulationCheckbox_CheckedChanged(object sender, EventArgs e)
    {
        EnableDateTimePickerUi(ScheduleNextStimulationCheckbox.IsChecked);
    }

    private DateTimeOffset GetSelectedDateTimeUtc()
    {
        // Missing values fall back to today and midnight; seconds are dropped, and the new
        // DateTime has unspecified kind, so ToUniversalTime converts it as local time.
        var  date = DatePicker.Date ?? DateTime.Today;
        var time = TimePicker.Time ?? TimeSpan.Zero;
        return new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 0).ToUniversalTime();
    }
    /// <summary>
    /// Holds the picker bounds and the preselected time produced by GetScheduleLimits.
    /// </summary>
    private class DateTimeLimits
    {
        public DateTimeOffset MinDatetime { get; set; }
        public DateTimeOffset MaxDatetime { get; set; }
        public DateTimeOffset RecommendedDatetime { get; set; }
    }
}
