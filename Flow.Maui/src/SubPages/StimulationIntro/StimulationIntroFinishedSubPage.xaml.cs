/*
 * Final page of the stimulation intro, whose done handler clears the seven intro pages from its
 * parent container and then dismisses itself.
 */
using System;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.StimulationIntro
{
	public partial class StimulationIntroFinishedSubPage : BaseSubPage
	{
		public StimulationIntroFinishedSubPage ()
		{
			InitializeComponent ();

			ShowToolbarBackButton = true;
			UseBottomSafeAreaiOS = true;
		}

        private async void DoneButton_Clicked(object sender, EventArgs e)
        {
            var parentContainer = this.ParentContainer;
            // Without a parent container there is nothing to dismiss, so the tap does nothing.
            if (parentContainer == null) return;
            // The listed intro pages are dismissed first and awaited, before this page itself is
            // dismissed.
            await parentContainer.DismissPageTypes(new[] { typeof(StimulationIntroSubPage1), typeof(StimulationIntroSubPage2), typeof(StimulationIntroSubPage3),
                 typeof(StimulationIntroSubPage4), typeof(StimulationIntroSubPage5), typeof(StimulationIntroSubPage6), typeof(StimulationIntroSubPage7) }, SubPageTransition.SlideHorizontal);
			await parentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
	}
}
