/*
 * Shows one questionnaire question with seven answer checkboxes and chains one page per question,
 * passing the same result model, start time and cell view model to each next page. Picking an
 * answer stores its index as this question's score and slides in the next page. On the last
 * question the page records elapsed seconds, sends the result through the API client behind a
 * splash page, then presents the result page. An isProcessingAnswer flag rejects new selections
 * while a selection and its transition are in progress. A scroll indicator fades in when content
 * overflows and fades out on scrolling.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Threading.Tasks;

namespace Flow.Maui.SubPages.Madrs;

public partial class MadrsQuestionSubPage : BaseSubPage
{
    /// <summary>
    /// Indexes 0 to 6 map to controls named CheckBox0 to CheckBox6, which GetCheckbox looks up by
    /// name.
    /// </summary>
    const int ANSWER_COUNT = 7;
    /// <summary>
    /// Milliseconds; FinishQuestionnaire waits for both the API call and this delay, so the splash
    /// stays up at least this long.
    /// </summary>
    const int DONE_SPLASH_PAGE_DURATION = 2000;

    readonly int questionIndex;
    /// <summary>
    /// Shared by every question page; each page writes only its own slot in Scores.
    /// </summary>
    readonly MadrsResultModel result;
    readonly BaseItemViewModel madrsCellViewModel;
    /// <summary>
    /// Set once by the first page and handed on, so SecondsSpent covers the whole run.
    /// </summary>
    readonly DateTimeOffset startTime;
    int selectedAnswerIndex;
    bool scrollIndicatorFadeOutInProgress;
    bool isProcessingAnswer;

    public static MadrsQuestionSubPage CreateFirstPage(BaseItemViewModel madrsCellViewModel)
    {
        // Starts at question 0 with a new result model and the current time as the start of the
        // timed run.
        return new MadrsQuestionSubPage(new(), madrsCellViewModel, 0, DateTimeOffset.Now);
    }

    public MadrsQuestionSubPage(MadrsResultModel result, BaseItemViewModel madrsCellViewModel, int questionIndex, DateTimeOffset startTime)
    {
        InitializeComponent();

        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
        UseLightToolbarButtons = true;
        ToolbarColor = MadrsQuestionViewModel.Questions[questionIndex].BackgroundColor;
        ToolbarDividerColor = MadrsQuestionViewModel.Questions[questionIndex].BackgroundColor;
        ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];
        Title = string.Format(Lang.MadrsQuestionPage_Title, questionIndex + 1, MadrsQuestionViewModel.Questions.Count);

        this.questionIndex = questionIndex;
        this.result = result;
        this.madrsCellViewModel = madrsCellViewModel;
        this.startTime = startTime;

        BindingContext = MadrsQuestionViewModel.Questions[questionIndex];

        // Re-selects a score already stored for this question; GoToNextQuestion returns early when
        // ParentContainer is null, so in that case only the checkbox is set.
        if(result.Scores[questionIndex] is int confirmedScore)
        {
            SelectAnswer(confirmedScore);
        }

        if (MadrsQuestionViewModel.Questions[questionIndex].Description != "")
        {
            var margin = DescriptionLabel.Margin;
            margin.Bottom -= 30;
            DescriptionLabel.Margin = margin;
        }
    }

    public override void OnAppearing()
    {
        FadeInScrollIndicator();
    }

    public override bool OnBackButton(bool nativeButton)
    {
        // Ignore presses on the back button while answers are being processed
        return !isProcessingAnswer;
    }

    async Task FadeInScrollIndicator()
    {
        // Waits before measuring so the heights read below come from laid-out content.
        await Task.Delay(500);

        // Shown only when content exceeds the viewport by more than 40 units, e.g. 700 against 650
        // gives 50 and shows it.
        var needsScroll = ScrollView.Content.Height - ScrollView.Height > 40;
        if (needsScroll)
        {
            ScrollIndicator.Opacity = 0;
            ScrollIndicator.IsVisible = true;
            await ScrollIndicator.FadeTo(1);
        }
    }

    private void ScrollIndicator_Tapped(object sender, EventArgs e)
    {
        // Note: Do not await this, the animation will otherwise look strange
        ScrollView.ScrollToAsync(CheckBox6, ScrollToPosition.Start, animated: true);
    }

    private void ScrollView_Scrolled(object sender, Microsoft.Maui.Controls.ScrolledEventArgs e)
    {
        FadeOutScrollIndicator();
    }

    async Task FadeOutScrollIndicator()
    {
        // Scrolled fires repeatedly; this guard keeps one fade running and skips an already hidden
        // indicator.
        if (scrollIndicatorFadeOutInProgress || !ScrollIndicator.IsVisible)
            return;

        scrollIndicatorFadeOutInProgress = true;
        await ScrollIndicator.FadeTo(0);
        ScrollIndicator.IsVisible = false;
        scrollIndicatorFadeOutInProgress = false;
    }

    void Checkbox_Checked(object sender, System.EventArgs e)
    {
        if (sender is not Button button)
            return;

        // Get checkbox from button
        if (button.Parent is not Views.CheckBox checkbox)
            return;

        var index = GetTappedIndex(checkbox);
        SelectAnswer(index);
    }

    void Space_Tapped(object sender, EventArgs args)
    {
        // Get checkbox from tapped answer space
        var index = GetTappedIndex(sender);
        SelectAnswer(index);
    }

    void ClearAllCheckboxes()
    {
        for (var i = 0; i < ANSWER_COUNT; i++)
        {
            GetCheckbox(i).IsChecked = false;
        }
    }

    Views.CheckBox GetCheckbox(int index)
    {
        // An unknown name falls back to CheckBox0 rather than returning null.
        return (FindByName($"CheckBox{index}") as Views.CheckBox) ?? CheckBox0;
    }

    int GetTappedIndex(object sender)
    {
        if (sender is not Element element)
            return 0;

        // ClassId must hold the answer index; a null ClassId gives 0 and non-numeric text throws
        // FormatException.
        var index = Convert.ToInt16(element.ClassId);
        return index;
    }

    async Task SelectAnswer(int index)
    {
        // Drops taps that arrive while a previous answer is still moving to the next page.
        if (isProcessingAnswer)
            return;

        isProcessingAnswer = true;
        ClearAllCheckboxes();

        GetCheckbox(index).IsChecked = true;

        selectedAnswerIndex = index;
        // The flag stays set until the transition finishes.
        await GoToNextQuestion();

        isProcessingAnswer = false;
    }

    async Task GoToNextQuestion()
    {
        if (ParentContainer is null)
            return;

        result.Scores[questionIndex] = selectedAnswerIndex;

        var isLastQuestion = questionIndex == MadrsQuestionViewModel.Questions.Count - 1;

        if (isLastQuestion)
        {
            // Truncated to whole seconds, e.g. 95.8 becomes 95.
            result.SecondsSpent = (int)(DateTimeOffset.Now - startTime).TotalSeconds;

            await FinishQuestionnaire();
        }
        else
        {
            var nextPage = new MadrsQuestionSubPage(result, madrsCellViewModel, questionIndex + 1, startTime);
            await ParentContainer.PresentSubPage(nextPage, SubPageTransition.SlideHorizontal);
        }
    }

    async Task FinishQuestionnaire()
    {
        if (ParentContainer is null)
            return;

        // Captured once so every later present and dismiss call targets the same container.
        var parentContainer = ParentContainer;

        try
        {
            // Started before the splash is shown so the request runs during it.
            var madrsResultsTask = App.AppManager.MainApiClient.SetMadrsResult(result);
            await parentContainer.PresentSubPage(new MadrsDoneSplashSubPage(), SubPageTransition.SlideHorizontal);

            var timerTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);
            // A 500 ms request still waits 2000 ms; a 3000 ms request waits 3000 ms.
            await Task.WhenAll(madrsResultsTask, timerTask);

            // Result is read only after WhenAll, so it is complete; a failed request would already
            // have thrown there.
            await parentContainer.PresentSubPage(new MadrsResultSubPage(madrsResultsTask.Result, madrsCellViewModel.ItemModel?.Meta?.ShouldAskForPromoterScore, madrsCellViewModel.ItemModel?.Meta?.ShouldShowPhq9), SubPageTransition.Fade);
            madrsCellViewModel.ClosedCommand.Execute(null);
        }
        catch (ApiClientException ex)
        {
            // On an API error, shows the alert and removes the splash before the finally block
            // clears the remaining questionnaire pages.
            await Alert.ShowFromException(ex);
            await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
        finally
        {
            // Pop all Madrs subpages
            await parentContainer.DismissPageTypes(
                [typeof(MadrsQuestionSubPage), typeof(MadrsIntroSubPage), typeof(MadrsDoneSplashSubPage)],
                SubPageTransition.SlideHorizontal);
        }
    }
}
