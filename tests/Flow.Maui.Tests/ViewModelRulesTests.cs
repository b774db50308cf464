/*
 * Tests the view-model rules behind the dashboard, progress and schedule pages, calling the view
 * models and cells directly rather than tapping through the screen. Most tests build models in
 * memory. The chart and schedule tests first call TestApp.Start, which only starts the app if it
 * isn't running yet. The last test subscribes to the shared app's StimulationButtonClicked event
 * and removes its handler in a finally block.
 */
using Flow.Maui.Models;
using Flow.Maui.ViewModels;
using Flow.Maui.Views.Cells.Home;
using Flow.Maui.Views.Cells.StimulationSchedule;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.VisualElements;
using Microsoft.Maui.Controls;
using Xunit;
using Filter = Flow.Maui.ViewModels.MadrsFiltersViewModel.Filter;

namespace Flow.Maui.Tests;

/// <summary>
/// The rules the dashboard, progress and schedule pages rest on: which card an item becomes and
/// when it counts as today, which session a course starts, the MADRS filters and the points and
/// scales of both charts, and what each schedule slot shows and does.
/// </summary>
public class ViewModelRulesTests
{
    /// <summary>
    /// Noon in the local offset keeps each date on its own day when times shift by a few hours.
    /// </summary>
    static DateTimeOffset Local(int month, int day) => new(new DateTime(2024, month, day, 12, 0, 0));

    /// <summary>
    /// Types that are not mapped, known or new, fall back to the plain ItemViewModel card.
    /// </summary>
    [Theory]
    [InlineData("find-clinician-support", typeof(FindAClinicianItemViewModel))]
    [InlineData("find-clinician-personalized_schedule", typeof(FindAClinicianItemViewModel))]
    [InlineData("invite-norneza", typeof(NornezaItemViewModel))]
    [InlineData("time-to-stimulate", typeof(StimulationItemViewModel))]
    [InlineData("chat-session", typeof(ItemViewModel))]
    [InlineData("some-new-type", typeof(ItemViewModel))]
    public void HomeFactory_GivesEachItemTypeItsCard(string type, Type card)
    {
        Assert.IsType(card, HomeItemViewModelFactory.CreateViewModel(new ItemModel { Type = type }));
    }

    [Fact]
    public void HomeCards_WithAButtonAreLargeCards()
    {
        var selector = new HomeTemplateSelector();
        DataTemplate Cell(string type) => selector.SelectTemplate(HomeItemViewModelFactory.CreateViewModel(new ItemModel { Type = type }), new StackLayout());

        // Cards with a button share one template instance and cards without one share another, so
        // Assert.Same compares the selector's results.
        Assert.Same(Cell("shop-flow-website"), Cell("find-clinician-support"));
        Assert.Same(Cell("madrs-questionnaire"), Cell("chat-session"));
        Assert.NotSame(Cell("shop-flow-website"), Cell("chat-session"));
    }

    [Fact]
    public void HomeCards_AreTodayUntilScheduledForALaterDay()
    {
        // An item with no scheduled date counts as today, and so does one whose date is already
        // past.
        Assert.True(new ItemViewModel(new ItemModel()).IsToday);
        Assert.True(new ItemViewModel(new ItemModel { DateScheduled = DateTimeOffset.Now.AddDays(-2) }).IsToday);
        Assert.False(new ItemViewModel(new ItemModel { DateScheduled = DateTimeOffset.Now.AddDays(1) }).IsToday);

        // A stimulation card that opens only tomorrow is neither today nor unlocked.
        var laterStimulation = new StimulationItemViewModel(new ItemModel { Meta = new ItemMetaModel { StimulationAvailableDate = DateTimeOffset.Now.AddDays(1) } });
        Assert.False(laterStimulation.IsToday);
        Assert.True(laterStimulation.IsLocked);
    }

    [Theory]
    [InlineData(-1, "s1")]
    [InlineData(0, "s2")]
    [InlineData(2, null)]
    public void Course_StartsTheSessionAfterTheLastCompleted(int completedIndex, string? next)
    {
        // CompletedIndex -1 means nothing is done, so s1 comes next; after index 2, the last one,
        // there is no next session.
        var course = new CourseModel { CompletedIndex = completedIndex, Sessions = [new() { Id = "s1" }, new() { Id = "s2" }, new() { Id = "s3" }] };

        Assert.Equal(next, new CourseContentViewModel(course).NextSession?.Id);
    }

    [Fact]
    public void MadrsFilters_TotalIsOnExactlyWhenNoQuestionIs()
    {
        // Total is the only filter on at the start.
        var filters = new MadrsFiltersViewModel();
        Assert.True(filters.IsTotalFilterActive);

        filters.IsMoodFilterActive = true;
        filters.IsSleepFilterActive = true;
        Assert.False(filters.IsTotalFilterActive);

        filters.IsMoodFilterActive = false;
        Assert.False(filters.IsTotalFilterActive);
        filters.IsSleepFilterActive = false;
        Assert.True(filters.IsTotalFilterActive);

        // Switching Total on turns every question filter off.
        filters.IsMoodFilterActive = true;
        filters.IsTotalFilterActive = true;
        Assert.False(filters.IsMoodFilterActive);
    }

    [Fact]
    public void MadrsPlot_DrawsTheAnsweredScoresOfTheChosenFilters()
    {
        TestApp.Start();
        var plot = new MadrsPlotViewModel(
        [
            new MadrsResultModel { Datetime = Local(1, 1), TotalScore = 30, Scores = [4, 4, 3, 3, 3, 3, 3, 3, 4] },
            new MadrsResultModel { Datetime = Local(1, 8), TotalScore = 20, Scores = [2, null, 2, 2, 2, 2, 2, 3, 3] }
        ]);

        // Only the total series is drawn at first, with 30 and 20; the Y axis tops out at 58.
        var total = Assert.IsType<LineSeries<DateTimePoint>>(Assert.Single(plot.Series));
        Assert.Equal(new double?[] { 30, 20 }, total.Values!.Select(point => point.Value));
        Assert.Equal(58.0, plot.YAxis[0].MaxLimit);

        // Switching a question filter on replaces the total series with that question's.
        plot.Filters.ToggleFilterCommand.Execute(Filter.FeelingsOfUnease);

        var unease = Assert.IsType<LineSeries<DateTimePoint>>(Assert.Single(plot.Series));
        // The second result left this question unanswered (null), so only the first result's 4 is
        // plotted, and the axis shrinks to 6.9.
        Assert.Equal(new double?[] { 4 }, unease.Values!.Select(point => point.Value));
        Assert.Equal(6.9, plot.YAxis[0].MaxLimit);
    }

    [Fact]
    public void MadrsPlot_AQuestionNeverAnsweredStillHidesTheDotsOfFiltersNotChosen()
    {
        TestApp.Start();
        var plot = new MadrsPlotViewModel([new MadrsResultModel { Datetime = Local(1, 1), TotalScore = 26, Scores = [null, 4, 3, 3, 3, 3, 3, 3, 4] }]);

        // The total's outer and inner dot.
        Assert.Equal(2, plot.VisualElements.OfType<SVGVisual>().Count(dot => dot.Width > 0));
    }

    [Fact]
    public void StimulationPlot_ScalesToTheTallestScheduledWeekShown()
    {
        TestApp.Start();
        var plot = new StimulationPlotViewModel(
        [
            new ProfileStimulationWeekModel { WeekStartDate = Local(1, 1), SessionsCompleted = 3, SessionsMissed = 1 },
            new ProfileStimulationWeekModel { WeekStartDate = Local(1, 8), SessionsCompleted = 6, SessionsMissed = 2 }
        ]);
        // The two weeks schedule 3 + 1 = 4 and 6 + 2 = 8 sessions; the taller week sets the top at
        // 8.5.
        Assert.Equal(8.5, plot.YAxis[0].MaxLimit);

        // Narrowing the visible range to the first week leaves only its 4 scheduled sessions,
        // which gives 5.5.
        plot.SyncXAxis(new DateTime(2024, 1, 1).Ticks, new DateTime(2024, 1, 7).Ticks, []);

        Assert.Equal(5.5, plot.YAxis[0].MaxLimit);
        Assert.Contains("3", plot.CompletedSessionsText);
    }

    [Fact]
    public void ScheduleWeek_FillsItsSlotsWithTheSessionsInOrder()
    {
        TestApp.Start();
        var week = new StimulationScheduleWeekModel
        {
            WeekStartDate = Local(1, 1),
            Sessions = [new() { Status = "completed" }, new() { Status = "missed" }, new() { Status = "waiting-today" }]
        };

        // Setting the BindingContext fills the cell's slots from the week's sessions.
        var cell = new StimulationScheduleWeekCell { BindingContext = new StimulationScheduleWeekViewModel(week, true) };

        var slots = cell.FindByName<Grid>("SessionSlots").Children.Cast<View>().ToList();
        Assert.Equal(StimulationScheduleWeekCell.SlotCount, slots.Count);
        // Three sessions fill the first three of the seven slots in order, and the rest stay
        // hidden.
        Assert.Equal(new[] { true, true, true, false, false, false, false }, slots.Select(slot => slot.IsVisible));
    }

    [Fact]
    public void ScheduleSession_OnlyTodaysWaitingSessionStartsAStimulation()
    {
        var app = TestApp.Start();
        int starts = 0;
        EventHandler count = (_, _) => starts++;
        app.StimulationButtonClicked += count;
        try
        {
            // Completed, missed and plain waiting sessions must not start a stimulation, and
            // neither may a slot with no session.
            foreach (var status in new[] { "completed", "missed", "waiting" })
                new StimulationScheduleSessionViewModel(new StimulationScheduleSessionModel { Status = status }).StartStimulationCommand.Execute(null);
            new StimulationScheduleSessionViewModel(null).StartStimulationCommand.Execute(null);
            Assert.Equal(0, starts);

            // Only a session waiting today raises StimulationButtonClicked.
            new StimulationScheduleSessionViewModel(new StimulationScheduleSessionModel { Status = "waiting-today" }).StartStimulationCommand.Execute(null);
            Assert.Equal(1, starts);
        }
        finally
        {
            // The app is shared by all tests, so the counting handler is removed even when an
            // assertion fails.
            app.StimulationButtonClicked -= count;
        }
    }
}
