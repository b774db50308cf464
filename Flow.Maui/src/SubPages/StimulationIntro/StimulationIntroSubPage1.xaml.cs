/*
 * Sets up the first stimulation intro screen with a back button and localized title, then slides
 * in the second intro screen when start is tapped.
 */
using Flow.Maui.Localization;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.StimulationIntro;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationIntroSubPage1 : BaseSubPage
{
	public StimulationIntroSubPage1()
	{
		InitializeComponent();

		ShowToolbarBackButton = true;
		UseBottomSafeAreaiOS = true;
		Title = Lang.StimulationIntro_Toolbar_Title;
	}

	void StartButton_Clicked(object sender, EventArgs e)
	{
		// With no parent container the null-conditional call skips navigation, so the tap does
		// nothing.
		ParentContainer?.PresentSubPage(new StimulationIntroSubPage2(), SubPageTransition.SlideHorizontal);
	}
}
