/*
 * Sets up a XAML sub-page with the native back button disabled, no toolbar stimulation button and
 * a white toolbar divider.
 */
using Flow.Maui.Localization;

namespace Flow.Maui.SubPages.Phq9;

public partial class Phq9DoneSplashSubPage : BaseSubPage
{
    public Phq9DoneSplashSubPage()
    {
        InitializeComponent();

        AllowNativeBackButton = false;
        ShowToolbarStimulationButton = false;
        ToolbarDividerColor = Colors.White;
    }
}
