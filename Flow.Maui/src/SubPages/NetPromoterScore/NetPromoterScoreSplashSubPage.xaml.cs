/*
 * Builds the splash sub-page from its XAML, then sets base-page options: no native back button, no
 * toolbar stimulation button, white toolbar divider.
 */
namespace Flow.Maui.SubPages.NetPromoterScore
{
    public partial class NetPromoterScoreSplashSubPage : BaseSubPage
    {
        public NetPromoterScoreSplashSubPage()
        {
            InitializeComponent();

            AllowNativeBackButton = false;
            ShowToolbarStimulationButton = false;
            ToolbarDividerColor = Colors.White;
        }
    }
}
