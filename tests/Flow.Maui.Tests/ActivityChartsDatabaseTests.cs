/*
 * Checks ActivityChartsDatabase, which is opened per user name. A day that was not stored throws
 * KeyNotFoundException. Saving the same day twice keeps the second version, and any time within
 * the day finds it.
 */
using Flow.Maui.Database;
using Flow.Maui.Models;
using Xunit;

namespace Flow.Maui.Tests;

public class ActivityChartsDatabaseTests
{
    public ActivityChartsDatabaseTests() => TestApp.Start();

    [Fact]
    public void ADayIsKeptPerUser_WhileAMissingDayThrows()
    {
        var day = new DateTime(2024, 3, 4);
        var database = new ActivityChartsDatabase("chart-user-a");
        database.Init();
        Assert.Throws<KeyNotFoundException>(() => database.GetActivityChartDay(day));

        var model = ActivityChartDayModel.CreateInstance(day);
        model.DayActivities[12].EntryText = "walk";
        database.AddActivityChartDay(model);
        // The second save uses text with quotes and SQL, which must come back unchanged, and it
        // replaces the first save of the same day.
        model.DayActivities[12].EntryText = "walk'); DROP TABLE ActivityChartEntries; --";
        model.DayActivities[12].MasteryScore = 3;
        database.AddActivityChartDay(model);

        // A time of 15:00 finds the day stored at midnight.
        var loaded = database.GetActivityChartDay(day.AddHours(15));
        Assert.Equal(24, loaded.DayActivities.Count);
        Assert.Equal(day.AddHours(12), loaded.DayActivities[12].DateTime);
        Assert.Equal(model.DayActivities[12].EntryText, loaded.DayActivities[12].EntryText);
        Assert.Equal(3, loaded.DayActivities[12].MasteryScore);
        Assert.Throws<KeyNotFoundException>(() => database.GetActivityChartDay(day.AddDays(1)));

        // A second user name sees none of the first user's days.
        var otherUser = new ActivityChartsDatabase("chart-user-b");
        otherUser.Init();
        Assert.Throws<KeyNotFoundException>(() => otherUser.GetActivityChartDay(day));
    }
}
