using Flow.Maui.Localization;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Phq9;

/// <summary>
/// Page that is shown before the weekly questionnaire. It contains a header
/// and two paragraphs of text, as well as a start button.
/// </summary>
public partial class Phq9IntroSubPage : BaseSubPage
{
	/// <summary>
	/// Constructor.
	/// </summary>
	public Phq9IntroSubPage()
	{
		InitializeComponent();

		ShowToolbarBackButton = false;
		ShowToolbarStimulationButton = false;
		Title = Lang.Phq9Questionnaire_title;
		ToolbarColor = (Color)Application.Current.Resources["PalePurpleColor"];
		ToolbarDividerColor = (Color)Application.Current.Resources["PalePurpleColor"];
	}

	/// <summary>
	/// Called when the close button is pressed.
	/// </summary>
	private async void CloseButton_Clicked(object sender, System.EventArgs e)
	{
		if (ParentContainer == null || !Displayed) return;

		await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
	}

	/// <summary>
	/// Called when the start button is clicked.
	/// </summary>
	private async void StartButton_Clicked(object sender, System.EventArgs e)
	{
		if (ParentContainer == null) return;

		await ParentContainer.PresentSubPage(Phq9QuestionSubPage.CreateFirstPage(), SubPageTransition.SlideHorizontal);
	}
}
