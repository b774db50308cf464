/*
 * Intro screen for the weekly questionnaire: the constructor styles the toolbar from app resources
 * and keeps the item view model, which Start passes on to build the first question page, while
 * Help slides up a popup.
 */
using Flow.Maui.Localization;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.Madrs;

public partial class MadrsIntroSubPage : BaseSubPage
{
    private readonly BaseItemViewModel madrsCellViewModel;
    public MadrsIntroSubPage(BaseItemViewModel madrsCellViewModel)
	{
		InitializeComponent();
        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
        UseLightToolbarButtons = true;
        Title = Lang.WeeklyQuestionnaire_title;
        // The toolbar and its divider share one dark color from application resources.
        ToolbarColor = (Color)Application.Current.Resources["MadrsScreenDarkColor"];
        ToolbarDividerColor = (Color)Application.Current.Resources["MadrsScreenDarkColor"];
        ToolbarTextStyle = (Style)Application.Current.Resources["ToolbarTitleLabelLight"];
        this.madrsCellViewModel = madrsCellViewModel;
    }

    async void HelpButton_Clicked(object sender, EventArgs e)
    {
        // Help is ignored while the page isn't displayed; Start checks only for a container.
        if (ParentContainer == null || !Displayed)
            return;

        await ParentContainer.PresentSubPage(new MadrsHelpPopup(), Views.SubPageTransition.SlideVertical);    
    }

    async void StartButton_Clicked(object sender, EventArgs e)
    {
        if (ParentContainer == null)
            return;

        await ParentContainer.PresentSubPage(MadrsQuestionSubPage.CreateFirstPage(madrsCellViewModel), Views.SubPageTransition.SlideHorizontal);
    }
}
