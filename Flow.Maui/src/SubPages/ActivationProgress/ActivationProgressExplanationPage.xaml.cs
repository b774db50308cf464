/*
 * Explains the activation and strengthening phases on a sub-page. The constructor binds the
 * supplied activation-progress view model, sets the title, enables both back buttons and fills two
 * bullet lists with four localized strings each. One click handler sends the user to the
 * long-term-use website, tagged with campaign parameters, through an exit-warning helper.
 */
using Flow.Maui.Localization;
using Flow.Maui.Resources.Styles;
using Flow.Maui.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace Flow.Maui.SubPages.ActivationProgress;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ActivationProgressExplanationPage : BaseSubPage
{
    public ActivationProgressExplanationPage(ActivationProgressViewModel activationProgress)
    {
        InitializeComponent();

        // The view model is passed in rather than created here, so the XAML bindings read the
        // caller's instance.
        BindingContext = activationProgress;
        Title = Lang.ActivationProgressPage_Title;

        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;

        // Each list gets its four bullets in the order the array gives them.
        ActivationBullets.SetElements([
            Lang.ActivationProgressExplanation_ActivationPhaseBullet1,
            Lang.ActivationProgressExplanation_ActivationPhaseBullet2,
            Lang.ActivationProgressExplanation_ActivationPhaseBullet3,
            Lang.ActivationProgressExplanation_ActivationPhaseBullet4]);
        StrengtheningBullets.SetElements([
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet1,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet2,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet3,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet4]);

    }
    public override void OnAppearing()
    {
        base.OnAppearing();
    }

    async void LongTermUse_Clicked(object sender, EventArgs e)
    {
        // The fixed UTM parameters start with '?', so the visit is attributed to this page.
        string url = Lang.WebsiteLongTermUseUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_ActivationProgressExplanationPage";
        // The browser call is passed as a delegate so it runs inside ExecuteWithExitWarning rather
        // than directly.
        await ExitWarning.ExecuteWithExitWarning(async () => await Utils.BrowserUtils.OpenAsync(url), false, true);
    }
}
