/*
 * Page for a paused subscription. It lets the user open the supplied URL behind an exit warning,
 * or cancel. Both paths close the headset preparation pages without animation and then slide this
 * page away. The back button only closes the preparation pages and reports the press as handled.
 */
using Flow.Maui.SubPages.Headset;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using System;
using System.Threading.Tasks;
using Flow.Maui.SubPages;
using Flow.Maui.Utils;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.Licensing;

public partial class SubscriptionPausedSubPage : BaseSubPage
{

    readonly string fixUrl;

    public SubscriptionPausedSubPage(string fixUrl)
    {
        InitializeComponent();
        this.fixUrl = fixUrl;
        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
    }

    public override bool OnBackButton(bool nativeButton)
    {
        ClosePrepareHeadsetPage();
        return true;
    }

    private async void ManageButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // A malformed URL throws UriFormatException. The error is tracked, and the page stays
            // open because the dismissal is skipped.
            await ExitWarning.ExecuteWithExitWarning(new Func<Task>(() => BrowserUtils.OpenAsync(fixUrl)), false, true);
            await DismissBackToHome();
        }
        catch (UriFormatException e2)
        {
            App.AppManager.TrackingManager.TrackError(e2, true);
        }
    }

    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        await DismissBackToHome();
    }

    private async Task DismissBackToHome()
    {
        // The container is read once; if there is none, nothing is closed or dismissed.
        SubPageContainer parentContainer = this.ParentContainer;
        if (parentContainer == null)
        {
            return;
        }
        await ClosePrepareHeadsetPage();
        await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
    }

    private async Task ClosePrepareHeadsetPage()
    {
        if (ParentContainer == null) return;

        // With no transition, the preparation pages underneath disappear silently before this page
        // slides out.
        await ParentContainer.DismissPageTypes(new[]
        {
            typeof(PrepareHeadsetSequenceSubPage),
            typeof(PrepareHeadsetSimpleSubPage)
        }, SubPageTransition.None);
    }
}
