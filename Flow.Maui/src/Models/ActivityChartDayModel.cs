/*
 * Holds one day of activity chart data as a list of hourly entries. CreateInstance builds an empty
 * day with 24 entries stamped at the given start plus 0 to 23 hours. The view-model constructor
 * converts exactly 24 entry view models back into models and takes the day's date from the first
 * one.
 */
using System;
using System.Collections.Generic;
using Flow.Maui.ViewModels;

namespace Flow.Maui.Models;

public class ActivityChartDayModel
{
    public DateTime DateTime;

    /// <summary>
    /// Capacity is preset from numberOfHrs, but the list starts empty and is filled only by
    /// InitEmpty or the view-model constructor.
    /// </summary>
    public List<ActivityChartEntryModel> DayActivities { get; } = new List<ActivityChartEntryModel>(numberOfHrs);

    private const int numberOfHrs = 24;

    public ActivityChartDayModel()
    {

    }

    public static ActivityChartDayModel CreateInstance(DateTime day)
    {
        var activityChartDayModel = new ActivityChartDayModel();
        activityChartDayModel.InitEmpty(day);
        return activityChartDayModel;
    }

    private void InitEmpty(DateTime day)
    {
        DateTime = day;
        // Hour i gets the day plus i hours, so a day passed at midnight yields entries 00:00
        // through 23:00; the given time of day is kept, not truncated.
        for (int i = 0; i < numberOfHrs; i++)
        {
            DayActivities.Add(new ActivityChartEntryModel
            {
                DateTime = DateTime.AddHours(i),
            });
        }
    }

    public ActivityChartDayModel(List<ActivityChartEntryViewModel> activitiesViewModels)
    {
        // Any other count is reported and the constructor returns early, leaving DayActivities
        // empty and DateTime at its default value.
        if (activitiesViewModels.Count != numberOfHrs)
        {
            App.AppManager.TrackingManager.TrackError(new ArgumentException($"activitiesViewModels must have {numberOfHrs} elements. {activitiesViewModels.Count} were given."), true);
            return;
        }
        activitiesViewModels.ForEach(viewModel => DayActivities.Add(viewModel.ToModel()));
        // Read after the copy, so the day's date is the first entry's timestamp.
        DateTime = DayActivities[0].DateTime;
    }
}
