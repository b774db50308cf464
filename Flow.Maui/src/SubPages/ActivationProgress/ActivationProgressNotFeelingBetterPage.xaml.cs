/*
 * Sets up an activation-progress sub-page bound to the given view model, with a localized title,
 * back navigation and a four-item bullet list; its long-term-use handler opens a tagged website
 * link through ExitWarning.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.ActivationProgress;

public partial class ActivationProgressNotFeelingBetterPage : BaseSubPage
{
    public ActivationProgressNotFeelingBetterPage(ActivationProgressViewModel activationProgress)
    {
        InitializeComponent();
        // The injected view model becomes the source for the XAML bindings.
        BindingContext = activationProgress;

        Title = Lang.ActivationProgressPage_Title;

        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;
        // The bullets appear in this order.
        StrengtheningBullets.SetElements([
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet1,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet2,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet3,
            Lang.ActivationProgressExplanation_StrengtheningPhaseBullet4,
        ]);
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
    }

    async void LongTermUse_Clicked(object sender, EventArgs e)
    {
        // The base address comes from localized resources, so it can differ by language; the query
        // tags the visit with this page's name.
        var url = Lang.WebsiteLongTermUseUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=ActivationProgressNotFeelingBetterPage";
        // The browser call is passed as a delegate, so ExitWarning decides when it runs.
        await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
    }
}
