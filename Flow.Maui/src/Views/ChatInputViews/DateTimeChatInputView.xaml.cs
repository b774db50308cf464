/*
 * Lets the user choose a date and time for a chat answer and sends it as a UTC value. Setting
 * Message fixes the view height and fills the pickers from the message's ScheduleActivityState, or
 * with tomorrow when there is none. Choosing a date moves focus to the time picker. On confirm,
 * the picked local minute is converted to UTC. A time later than now is reported through
 * NotifyOptionSelected with no options; otherwise an alert is shown and input reopens.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views.ChatInputViews;

public partial class DateTimeChatInputView : BaseChatInputView
{
    private ScheduleActivityState scheduleActivityState;

    private bool enabled;

    public DateTimeChatInputView()
    {
        InitializeComponent();
        // Blocks past dates before any message sets its own limits.
        if (DatePickerField != null) DatePickerField.MinimumDate = DateTime.Now;
    }


    public override bool IsInputEnabled
    {
        get => enabled;
        set
        {
            enabled = value;
            if (DatePickerField != null) DatePickerField.IsEnabled = value;
            if (TimePickerField != null) TimePickerField.IsEnabled = value;
            // All three controls follow one flag, so OnAppeared and ConfirmButton_Clicked lock or
            // unlock the whole input at once.
            ConfirmButton.IsEnabled = value;
        }
    }

    protected override void OnMessageSet()
    {
        //Needed height calculated from font size and paddings
        NeededHeight = 50;

        // A null Message yields a null state, which SetDatesAndTimes treats as having no schedule
        // limits.
        scheduleActivityState = (ScheduleActivityState)Message?.ActivityState;

        SetDatesAndTimes(scheduleActivityState);
    }

    private void DatePicker_OnDateSelected(object sender, DateChangedEventArgs e)
    {
        TimePickerField?.Focus();
    }

    private void SetDatesAndTimes(ScheduleActivityState activityState)
    {
        if (activityState == null)
        {
            var tomorrow = DateTimeOffset.Now + new TimeSpan(1, 0, 0, 0);

            DatePickerField.Date = tomorrow
                .LocalDateTime.Date;
            TimePickerField.Time = tomorrow.LocalDateTime.TimeOfDay;
            DatePickerField.MinimumDate = DateTime.Now; //Do not use subtract from startDate, set time in past
        }
        else
        {
            DatePickerField.MinimumDate = activityState.MinDatetime.LocalDateTime;
            DatePickerField.MaximumDate = activityState.MaxDatetime.LocalDateTime;
            DatePickerField.Date = activityState.RecommendedDatetime.LocalDateTime;
            TimePickerField.Time = activityState.RecommendedDatetime.LocalDateTime.TimeOfDay;
        }
    }

    private DateTime GetUtcDateTime()
    {
        var date = DatePickerField.Date ?? DateTime.Today;
        var time = TimePickerField.Time ?? TimeSpan.Zero;
        // Seconds are dropped: a pick of 14:30 becomes 14:30:00 local time before conversion to
        // UTC.
        var selectedDatetimeLocal = new DateTime(date.Year,
            date.Month, date.Day, time.Hours, time.Minutes, 0);
        var utcDateTime = selectedDatetimeLocal.ToUniversalTime();
        return utcDateTime;
    }

    private void ConfirmButton_Clicked(object sender, EventArgs e)
    {
        var utcDateTime = GetUtcDateTime();
        var res = new DatetimeResponseValueModel
        {
            Datetime = DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc)
        };

        // Input is locked before the check and reopens only when the chosen time is rejected.
        IsInputEnabled = false;

        if (res.Datetime > DateTime.UtcNow)
        {
            NotifyOptionSelected(null, res);
        }
        else
        {
            Microsoft.Maui.Controls.Application.Current?.MainPage?.DisplayAlert(
                Lang.DateTimeChatInputView_ConfirmButton_Clicked_Try_again,
                Lang.DateTimeChatInputView_ConfirmButton_Clicked_Set_up_time_in_the_future,
                Lang.DateTimeChatInputView_ConfirmButton_Clicked_OK);
            // The time resets to now, so a retry starts from the current time.
            if (TimePickerField != null) TimePickerField.Time = DateTime.Now.TimeOfDay;
            IsInputEnabled = true;
        }
    }
}
