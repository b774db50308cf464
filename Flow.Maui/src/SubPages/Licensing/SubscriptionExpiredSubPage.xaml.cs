using Flow.Maui.Localization;
using Flow.Maui.SubPages.Headset;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Licensing;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SubscriptionExpiredSubPage : BaseSubPage
{
    public SubscriptionExpiredSubPage()
    {
        InitializeComponent();

        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
    }

    public override bool OnBackButton(bool nativeButton)
    {
        // Close any open headset pairing sub-pages, but stay on this page
        _ = ClosePrepareHeadsetPage();

        return true;
    }

    private async void AlreadyHaveCodeButton_Clicked(object sender, System.EventArgs e)
    {
        if (ParentContainer is not { } parentContainer)
            return;

        await ActivateHeadsetSubPage.ShowIfNotAlreadyShown(parentContainer);
        parentContainer.RemoveSubPage(this);
    }

    private async void ManageButton_Clicked(object sender, System.EventArgs e)
    {
        // Jump out to the shop
        var url = Lang.WebsiteShopUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_SubscriptionExpiredPage";
        await ExitWarning.ExecuteWithExitWarning(
            () => BrowserUtils.OpenAsync(url), false, true);

        await DismissBackToHome();
    }

    private async void CancelButton_Clicked(object sender, System.EventArgs e)
    {
        await DismissBackToHome();
    }
        
    private async Task DismissBackToHome()
    {
        if (ParentContainer is not { } parentContainer)
            return;

        await ClosePrepareHeadsetPage();
        await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
    }

    private async Task ClosePrepareHeadsetPage()
    {
        if (ParentContainer is null)
            return;

        // Parent sub-page is usually the headset pairing page, but if it was activated via the
        // headset info page (didn't work the first time), the parent is the 'prepare' page
        await ParentContainer.DismissPageTypes(new[]
        {
            typeof(PrepareHeadsetSequenceSubPage),
            typeof(PrepareHeadsetSimpleSubPage)
        }, SubPageTransition.None);
    }
}
