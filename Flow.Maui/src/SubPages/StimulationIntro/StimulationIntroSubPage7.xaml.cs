/*
 * Shows one stimulation intro step: Next slides the parent container on to the finished step, and
 * the long-term-use link opens a tagged web page behind an exit warning.
 */
using Flow.Maui.Utils;
using Flow.Maui.Localization;
using Microsoft.Maui.Controls;


namespace Flow.Maui.SubPages.StimulationIntro;

public partial class StimulationIntroSubPage7 : BaseSubPage
{
	public StimulationIntroSubPage7()
	{
		InitializeComponent();
		ShowToolbarBackButton = true;
		UseBottomSafeAreaiOS = true;
		this.Title = Lang.StimulationIntro_6;
	}

	private void NextButton_Clicked(object? sender, EventArgs e)
	{
		// If the page has no parent container, nothing happens.
		ParentContainer?.PresentSubPage(new StimulationIntroFinishedSubPage(), Views.SubPageTransition.SlideHorizontal);
	}

    private async void LongTermUse_Clicked(object sender, EventArgs e)
	{
        // The query string tags the visit as coming from this page of the app.
        string url = Lang.WebsiteLongTermUseUrl + "?utm_source=flow_app&utm_medium=app&utm_campaign=App_IntroToStimulationLongTermUseSubPage";
        await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), false, true);
    }

}
