/*
 * Shows one step of the stimulation intro sequence and, when its next button is clicked, asks the
 * hosting container to slide in the following step page.
 */
using System;
using Flow.Maui.Localization;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;

namespace Flow.Maui.SubPages.StimulationIntro
{
    public partial class StimulationIntroSubPage5 : BaseSubPage
    {
        public StimulationIntroSubPage5()
        {
            InitializeComponent();
            ShowToolbarBackButton = true;

            UseBottomSafeAreaiOS = true;

            Title = Localization.Lang.StimulationIntro_4;
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            // When the page has no parent container, the null-conditional call skips navigation,
            // so the click does nothing.
            ParentContainer?.PresentSubPage(new StimulationIntroSubPage6(), SubPageTransition.SlideHorizontal);
        }
    }
}
