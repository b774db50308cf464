/*
 * Loads the XAML layout, then disables native back navigation, hides the toolbar stimulation
 * button and whitens the toolbar divider.
 */
namespace Flow.Maui.SubPages.Madrs;

public partial class MadrsDoneSplashSubPage : BaseSubPage
{
    public MadrsDoneSplashSubPage()
    {
        InitializeComponent();

        AllowNativeBackButton = false;
        ShowToolbarStimulationButton = false;
        ToolbarDividerColor = Colors.White;
    }
}
