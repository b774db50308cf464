/*
 * Shows a splash sub-page with back navigation disabled, then closes itself two seconds after
 * appearing, taking the check-in and finished-stimulation pages with it.
 */
using Flow.Maui.Localization;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.FirstStimulationCheckIn;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FirstStimulationCheckInSplashSubPage : BaseSubPage {
	public FirstStimulationCheckInSplashSubPage() {
		InitializeComponent();
		ShowToolbarBackButton = false;
		AllowNativeBackButton = false;
		UseBottomSafeAreaiOS = true;
		ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;
	}

	public override void OnAppearing() {
		base.OnAppearing();
		// Not awaited, so OnAppearing returns at once while the delay runs.
		CloseAfterDelay();
	}

	private async Task CloseAfterDelay() {
        // Captured before the delay; without a container, the page never closes.
        var parentContainer = ParentContainer;
        if (parentContainer is null) return;

        await Task.Delay(2000);

		// Earlier pages leave the stack first, so dismissing this page afterwards does not reveal
		// them.
		await parentContainer.DismissPageTypes([typeof(FirstStimulationCheckInSubPage), typeof(SubPages.Stimulation.FinishedStimulationSubPage)], SubPageTransition.SlideHorizontal);

		await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
	}
}
