#nullable disable
namespace Flow.Maui.SubPages.StimulationIntro;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationIntroSubPage4 : BaseSubPage
{
    public StimulationIntroSubPage4()
    {
        InitializeComponent();

        ShowToolbarBackButton = true;

        UseBottomSafeAreaiOS = true;

        Title = Localization.Lang.StimulationIntro_3;
    }

    private void NextButton_Clicked(object sender, EventArgs e)
    {
        // Each tap builds a new page 5 and hands it to the parent container with a horizontal
        // slide; when no parent container is set, the tap does nothing.
        ParentContainer?.PresentSubPage(new StimulationIntroSubPage5(), Views.SubPageTransition.SlideHorizontal);
    }
}
