/*
 * Checks view models and sub pages created directly rather than reached by walking the app:
 * TestApp prepares the app, and view models are built on the UI thread through PhoneHost.OnUi.
 * Tests read computed labels, flags and chart data, and run window commands to see the visible
 * date range move. MADRS pages are presented with the QuestionnaireJobTests helpers to check where
 * closing leads and which scores the server receives.
 */
using Flow.Maui.Host;
using Flow.Maui.Models;
using Flow.Maui.SubPages.Madrs;
using Flow.Maui.Tests.Jobs;
using Flow.Maui.ViewModels;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.SKCharts;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// The rules under the questionnaire and progress jobs: which activation progress page a card
/// leads to, the progress page's score labels, date window and chart axes, where the MADRS result
/// page goes on, and that a changed MADRS answer is the one sent.
/// </summary>
public class QuestionnaireRulesTests
{
    /// <summary>
    /// Builds a result with only its time and total set, which is all the progress view model needs
    /// in these tests.
    /// </summary>
    static MadrsResultModel Result(DateTime when, int total) => new() { Datetime = when, TotalScore = total };

    [Theory]
    [InlineData(14, 0.5f, null, false, true, false)]         // not at the goal yet: the explanation
    [InlineData(15, 0.15f, null, true, true, false)]         // the score improved enough: feeling better
    [InlineData(15, 0.14f, null, true, false, true)]         // else the user is asked
    [InlineData(15, 0f, "little-better", true, true, false)] // and the answer decides
    [InlineData(15, 0f, "worse", true, false, false)]
    public void ActivationProgress_GoalImprovementAndAnswerChooseThePage(int current, float improvement, string? feeling,
        bool goalReached, bool feelingBetter, bool askQuestions)
    {
        TestApp.Start();
        // Total is 15, so a current value of 15 counts as reaching the goal and 14 does not.
        var meta = new ItemMetaModel { Current = current, Total = 15, MadrsImprovement = improvement };
        if (feeling != null)
            meta.FeelingResponse = new() { ["feeling"] = feeling };

        var card = PhoneHost.OnUi(() => new ActivationProgressViewModel(new ItemModel { Type = "activation-progress", Meta = meta }));

        Assert.Equal((goalReached, feelingBetter, askQuestions), (card.IsGoalReached, card.IsFeelingBetter, card.ShallAnswerQuestions));
        // The float is widened to double, so 0.15f becomes slightly more than 0.15 and passes the
        // threshold, while 0.14f stays under it. The text is expected to show the percentage, such
        // as "15%", only in the first case.
        Assert.Equal(improvement >= 0.15, card.MadrsImprovementFormattedText.ToString().Contains($"{improvement * 100:0}%"));
    }

    /// <summary>
    /// The row 30 to 18 gives (18 - 30) / 30 = -40% with a green down arrow. Equal scores show no
    /// label and no icon.
    /// </summary>
    [Theory]
    [InlineData(30, 18, "-40%", "arrow_down_green.png")]
    [InlineData(0, 27, "50%", "arrow_up_black.png")] // from a start of 0 the change is counted in 54ths
    [InlineData(20, 20, "", "")]
    public void Progress_ShowsTheChangeFromTheFirstToTheLatestScore(int first, int latest, string change, string icon)
    {
        TestApp.Start();
        var progress = PhoneHost.OnUi(() => new TreatmentProgressViewModel([Result(DateTime.Now.AddDays(-14), first), Result(DateTime.Now, latest)]));

        Assert.Equal(($"Start: {first}", $"Latest: {latest}", change, icon),
            (progress.FirstScoreLabel, progress.LastScoreLabel, progress.FirstLastScoreDifferenceLabel, progress.DifferenceIconSource));
    }

    [Fact]
    public void Progress_WindowSlidesByItsLengthBetweenTheFirstResultAndNow()
    {
        TestApp.Start();
        var first = DateTime.Now.AddDays(-100);
        var progress = PhoneHost.OnUi(() => new TreatmentProgressViewModel([Result(first, 30), Result(DateTime.Now.AddDays(-1), 18)]));
        // Before a range is picked, the window starts at the first result, and no arrows are
        // needed.
        Assert.Equal(first, progress.FirstDateShown, TimeSpan.FromSeconds(1));
        Assert.False(progress.IsBackwardButtonVisible || progress.IsForwardButtonVisible);

        progress.Show1MonthCommand.Execute(null);
        // A month is 365.25 / 12 = 30.4375 days. The window ends now, so only the backward arrow
        // appears.
        Assert.Equal(TimeSpan.FromDays(30.4375), progress.LastDateShown - progress.FirstDateShown);
        Assert.True(progress.IsBackwardButtonVisible);
        Assert.False(progress.IsForwardButtonVisible);

        // Four steps of 30.4375 days come to 121.75 days, which is more than the 100 days of data,
        // so the window is expected to stop at the first result.
        for (var i = 0; i < 4; i++)
            progress.BackCommand.Execute(null);
        Assert.Equal((first, first.AddDays(30.4375)), (progress.FirstDateShown, progress.LastDateShown));
        Assert.False(progress.IsBackwardButtonVisible);
        Assert.True(progress.IsForwardButtonVisible);

        // Four steps forward are expected to stop again at the present, with the width unchanged.
        for (var i = 0; i < 4; i++)
            progress.ForwardCommand.Execute(null);
        Assert.Equal(DateTime.Now, progress.LastDateShown, TimeSpan.FromSeconds(5));
        Assert.Equal(TimeSpan.FromDays(30.4375), progress.LastDateShown - progress.FirstDateShown);
    }

    [Fact]
    public void Progress_OverAMonthLabelsEachWeeklySeparatorAndDrawsWeekWideColumns()
    {
        TestApp.Start();
        var week = new ProfileStimulationWeekModel { WeekStartDate = DateTime.Now.AddDays(-7), SessionsCompleted = 3 };
        var progress = PhoneHost.OnUi(() => new TreatmentProgressViewModel([Result(DateTime.Now.AddDays(-60), 30), Result(DateTime.Now, 18)], [week]));
        progress.Show1MonthCommand.Execute(null);

        var labels = progress.MadrsPlot.XSeparators.Select(progress.MadrsPlot.XAxis[0].Labeler).ToList();
        // A window of 30.4375 days with a separator each week should produce five different
        // labels.
        Assert.Equal(5, labels.Distinct().Count());

        var plot = progress.StimulationPlot;
        // The chart is drawn off screen with the plot's own series, axes and margin, because the
        // column visuals only get their size once the chart has been drawn.
        var chart = new SKCartesianChart { Width = 400, Height = 200, Series = plot.Series, XAxes = plot.XAxis, YAxes = plot.YAxis, DrawMargin = plot.DrawMargin };
        chart.GetImage().Dispose();
        // The second series has one point here, the single week, and its drawn column must be
        // about one week wide on this 400-pixel chart.
        var column = (RoundedRectangleGeometry)plot.Series[1].Fetch(chart.CoreChart).Single().Context.Visual!;
        Assert.InRange(column.Width, 10, 14);
    }

    [Fact]
    public void Progress_WithoutScoresShowsAWeekAndPlaceholders()
    {
        TestApp.Start();
        var progress = PhoneHost.OnUi(() => new TreatmentProgressViewModel([], []));

        // With no data, the window is one week long, checked within a small tolerance.
        Assert.InRange((progress.LastDateShown - progress.FirstDateShown).TotalDays, 6.99, 7.01);
        Assert.Equal(("Start:", "Latest:"), (progress.FirstScoreLabel, progress.LastScoreLabel));
        Assert.True(progress.ShowPlaceholderText && progress.ShowStimulationPlaceholderText);
        Assert.False(progress.IsBackwardButtonVisible || progress.IsForwardButtonVisible);
    }

    [Theory]
    [InlineData(true, true)]   // the PHQ-9 comes first, and feedback is not asked
    [InlineData(false, false)] // with neither asked, back where the questionnaire began
    public void MadrsResult_CloseGoesToThePhq9BeforeFeedback(bool phq9, bool feedback)
    {
        TestApp.LoggedIn();
        // The page shown before the result page is kept so that closing can be checked to return
        // to that exact instance.
        var before = PhoneHost.OnUi(() => QuestionnaireJobTests.Container.CurrentSubPage);
        QuestionnaireJobTests.Present(() => new MadrsResultSubPage([Result(DateTime.Now, 20)], feedback, phq9));

        PhoneHost.Tap("Close");
        if (phq9)
        {
            // The PHQ-9 intro is opened by closing the result page, and closing the intro must
            // also lead back.
            TestApp.WaitFor("9 short questions");
            PhoneHost.Tap("Close");
        }

        // Reference equality: the container must show the same page object again, not a new one of
        // the same type.
        Assert.Same(before, PhoneHost.OnUi(() => QuestionnaireJobTests.Container.CurrentSubPage));
    }

    [Fact]
    public void MadrsQuestion_GoingBackShowsTheAnswerAndAChangedAnswerIsSent()
    {
        TestApp.LoggedIn();
        var card = new MadrsItemViewModel(new ItemModel { Type = "madrs-questionnaire", Meta = new ItemMetaModel() });
        QuestionnaireJobTests.Present(() => MadrsQuestionSubPage.CreateFirstPage(card));
        // The first question is answered with a 4 before going back to it.
        QuestionnaireJobTests.Answer([4]);

        // Tapping the question header goes back to the previous question, where the earlier 4 is
        // still ticked.
        PhoneHost.Tap(TestApp.WaitFor("Question 2 of 9"));
        TestApp.WaitFor("(x) 4");
        PhoneHost.Tap(QuestionnaireJobTests.Item("( ) 1"));
        // After the first answer is changed to 1, the remaining eight questions are answered with
        // 1 starting from question 2.
        QuestionnaireJobTests.Answer([1, 1, 1, 1, 1, 1, 1, 1], question: 2);

        TestApp.WaitFor("Your result", 20);
        var sent = TestApp.Api(HttpMethod.Get, "profile/", TestApp.User)["madrs_results"]!.Last();
        // Nine 1s show that the changed answer replaced the first 4 in what was sent.
        Assert.Equal(Enumerable.Repeat(1, 9), sent["scores"]!.Select(score => (int)score));
        PhoneHost.Tap("Close");
    }
}
