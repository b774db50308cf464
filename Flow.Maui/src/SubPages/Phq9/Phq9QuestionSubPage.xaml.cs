/*
 * Runs one page of a PHQ-9 questionnaire, with one page per question. Each page shows the question
 * at its index and records the chosen answer into a result object that all pages share. It then
 * either pushes a new page for the next index or, after the last question, uploads the result
 * while a splash page shows. The shared result and start time pass from page to page through the
 * constructor, so the time spent covers the whole run.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Convert = System.Convert;
using CheckBox = Flow.Maui.Views.CheckBox;

namespace Flow.Maui.SubPages.Phq9;

public partial class Phq9QuestionSubPage
{
    const int ANSWER_COUNT = 4;
    const int DONE_SPLASH_PAGE_DURATION = 2000;
    
    public static Phq9QuestionSubPage CreateFirstPage()
    {
        return new Phq9QuestionSubPage(new Phq9ResultModel(), 0, DateTimeOffset.Now);
    }

    readonly int questionIndex;
    readonly Phq9ResultModel result;
    readonly DateTimeOffset startTime;

    int selectedAnswerIndex;
    bool isProcessingAnswer;

    /// <summary>
    /// Reads a stored score for this index from the shared result, so a question that already has
    /// an answer shows it as checked.
    /// </summary>
    public Phq9QuestionSubPage(Phq9ResultModel result, int questionIndex, DateTimeOffset startTime)
    {
        InitializeComponent();
        
        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
        ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelFont"];
        ToolbarDividerColor = Colors.White;
        // The index is shown one-based, so index 0 of N questions is passed as 1 and N.
        Title = string.Format(Lang.Phq9QuestionPage_Title, questionIndex + 1, Phq9QuestionViewModel.Questions.Count);
        this.questionIndex = questionIndex;
        this.result = result;
        this.startTime = startTime;

        BindingContext = Phq9QuestionViewModel.Questions[questionIndex];

        var currentAnswer = result.Scores[questionIndex]; 
        if (currentAnswer != null)
        {
            SelectAnswer(currentAnswer.Value);
        }
    }

    /// <summary>
    /// Returning false while an answer is being processed stops the back button from working during
    /// a page transition.
    /// </summary>
    public override bool OnBackButton(bool nativeButton)
    {
        return !isProcessingAnswer;
    }
    
    void Checkbox_Checked(object sender, EventArgs e)
    {
        // The tap comes from a button inside a CheckBox, so the answer index is read from the
        // parent box and not from the button.
        if (sender is not Button { Parent: CheckBox box })
            return;
        
        int index = GetTappedIndex(box);
        SelectAnswer(index);
    }
    
    void Space_Tapped(object? sender, EventArgs args)
    {
        int index = GetTappedIndex(sender);
        SelectAnswer(index);
    }

    void ClearAllCheckboxes()
    {
        for (int i = 0; i < ANSWER_COUNT; i++)
        {
            GetCheckbox(i).IsChecked = false;
        }
    }
    
    CheckBox GetCheckbox(int index)
    {
        // Looks up the named checkbox by index, so index 3 resolves to "CheckBox3".
        if (this.FindByName<CheckBox>("CheckBox" + index) is { } targetBox)
            return targetBox;
        
        // Fall back to the default checkbox if no checkbox is found at given index
        return CheckBox0;
    }

    int GetTappedIndex(object? sender)
    {
        // A sender that is not an Element maps to answer 0, and a null ClassId also converts to 0.
        if (sender is not Element element)
            return 0;
        
        int index = Convert.ToInt16(element.ClassId); 
        return index;
    }
    
    async Task SelectAnswer(int index)
    {
        // This flag blocks a second tap from starting another advance until the current one has
        // finished.
        if (isProcessingAnswer)
            return;
        
        isProcessingAnswer = true;
        ClearAllCheckboxes();
        
        var checkedBox = GetCheckbox(index);
        checkedBox.IsChecked = true;
        
        selectedAnswerIndex = index;
        
        await GoToNextQuestion();

        isProcessingAnswer = false;
    }
    
    async Task GoToNextQuestion()
    {
        if (ParentContainer == null)
            return;
        
        // The score is written before branching, so the last answer is in the result before it is
        // uploaded.
        result.Scores[questionIndex] = selectedAnswerIndex;

        if (questionIndex == Phq9QuestionViewModel.Questions.Count - 1)
        {
            // The cast truncates, so 95.7 seconds is stored as 95.
            result.SecondsSpent = (int) (DateTimeOffset.Now - startTime).TotalSeconds;
            
            await FinishQuestionnaire();        
        }
        else
        {
            var nextPage = new Phq9QuestionSubPage(result, questionIndex + 1, startTime);
            
            await ParentContainer.PresentSubPage(nextPage, SubPageTransition.SlideHorizontal);
        }
    }
    
    async Task FinishQuestionnaire()
    {
        if (ParentContainer == null)
            return;
        
        // The container is held in a local so every later call here uses the same container.
        var container = ParentContainer;

        try
        {
            // The upload starts before the splash page is presented, so the two overlap.
            var phq9ResultsTask = App.AppManager.MainApiClient.SetPhq9Result(result);
            var donePage = new Phq9DoneSplashSubPage();
            
            await container.PresentSubPage(donePage, SubPageTransition.SlideHorizontal);

            // Show the splash page for a bit so the user won't get confused between the transitions
            var timerTask = Task.Delay(DONE_SPLASH_PAGE_DURATION);

            // Waits for both the upload and the delay, so the splash page stays up for at least
            // DONE_SPLASH_PAGE_DURATION milliseconds.
            await Task.WhenAll(phq9ResultsTask, timerTask);
        }
        catch (ApiClientException error)
        {
            await Alert.ShowFromException(error);
            await container.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
        finally
        {
            // Runs on success and on an API error, and removes every questionnaire page type
            // together.
            await container.DismissPageTypes(new[] { typeof(Phq9QuestionSubPage), typeof(Phq9IntroSubPage), typeof(Phq9DoneSplashSubPage)}, SubPageTransition.SlideHorizontal);
        }
    }
}
