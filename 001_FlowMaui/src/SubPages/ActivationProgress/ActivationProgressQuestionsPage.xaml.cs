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

    public ActivationProgressQuestionsPage(ActivationProgressViewModel activationProgress)
    {
        InitializeComponent();

        viewModel = activationProgress;
        BindingContext = activationProgress;
        Title = Lang.ActivationProgressPage_Title;

        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;
    }

    private void QuestionButton1_Tapped(object sender, EventArgs e)
    {
        SendResponse("much-better");
    }

    private void QuestionButton2_Tapped(object sender, EventArgs e)
    {
        SendResponse("little-better");
    }

    private void QuestionButton3_Tapped(object sender, EventArgs e)
    {
        SendResponse("same");
    }

    private void QuestionButton4_Tapped(object sender, EventArgs e)
    {
        SendResponse("worse");
    }

    private void QuestionButton5_Tapped(object sender, EventArgs e)
    {
        SendResponse("much-worse");
    }

    private async Task SendResponse(string responseValue)
    {
        try
        {
            ActivationFeelingModel activationFeelingUserFeature = new(responseValue);
            Task setUserFeatureTask = App.AppManager.MainApiClient.SetUserFeature(activationFeelingUserFeature);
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
    }
}
