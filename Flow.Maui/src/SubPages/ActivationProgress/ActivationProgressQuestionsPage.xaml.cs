/*
 * Shows five answer buttons asking how the user feels, each sending a fixed response value as a
 * user feature through the main API client. Once the save and a short delay have both finished,
 * the page presents a follow-up page sharing the same view model, chosen by whether the answer was
 * one of the two "better" values, and then removes itself from its container. An API error shows
 * an alert and dismisses the current sub page instead.
 */
using Flow.Maui.Api;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Resources.Styles;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.ActivationProgress;

public partial class ActivationProgressQuestionsPage : BaseSubPage
{
    private ActivationProgressViewModel viewModel;
    private bool isSendingResponse;

    public ActivationProgressQuestionsPage(ActivationProgressViewModel activationProgress)
    {
        InitializeComponent();

        viewModel = activationProgress;
        BindingContext = activationProgress;
        Title = Lang.ActivationProgressPage_Title;

        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;
    }

    private async void QuestionButton1_Tapped(object sender, EventArgs e)
    {
        await SendResponse("much-better");
    }

    private async void QuestionButton2_Tapped(object sender, EventArgs e)
    {
        await SendResponse("little-better");
    }

    private async void QuestionButton3_Tapped(object sender, EventArgs e)
    {
        await SendResponse("same");
    }

    private async void QuestionButton4_Tapped(object sender, EventArgs e)
    {
        await SendResponse("worse");
    }

    private async void QuestionButton5_Tapped(object sender, EventArgs e)
    {
        await SendResponse("much-worse");
    }

    private async Task SendResponse(string responseValue)
    {
        // Drops taps that arrive while a response is in flight, so a double tap sends only one
        // answer; the finally block reopens the gate after success or failure.
        if (isSendingResponse)
            return;
        isSendingResponse = true;
        try
        {
            ActivationFeelingModel activationFeelingUserFeature = new(responseValue);
            Task setUserFeatureTask = App.AppManager.MainApiClient.SetUserFeature(activationFeelingUserFeature);
            // Runs alongside the API call, so the wait lasts as long as the slower of the two and
            // at least 250 ms.
            Task delayToSeeTheAnimations = Task.Delay(250);
            await Task.WhenAll(setUserFeatureTask, delayToSeeTheAnimations);

            if (
                ParentContainer != null
            )
            {
                if (responseValue == "much-better" || responseValue == "little-better")
                {
                    await ParentContainer.PresentSubPage(
                        new ActivationProgressFeelingBetterPage(viewModel),
                        SubPageTransition.SlideHorizontal
                    );
                }
                else
                {
                    await ParentContainer.PresentSubPage(
                        new ActivationProgressNotFeelingBetterPage(viewModel),
                        SubPageTransition.SlideHorizontal
                    );
                }

                // Runs only after the follow-up page has been presented, taking this question page
                // out of the container.
                ParentContainer?.RemoveSubPage(this);
            }
        }
        catch (ApiClientException ex)
        {
            await Alert.ShowFromException(ex);
            if (ParentContainer == null)
                return;
            await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
        finally
        {
            isSendingResponse = false;
        }
    }
}
