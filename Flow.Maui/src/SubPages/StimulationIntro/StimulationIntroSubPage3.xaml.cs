/*
 * Builds an intro sub-page that shows a localized title and two localized bullet points, and moves
 * on to the next intro sub-page when its button is clicked.
 */
using System;
using System.Collections.Generic;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;

namespace Flow.Maui.SubPages.StimulationIntro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StimulationIntroSubPage3 : BaseSubPage
   {
        public StimulationIntroSubPage3()
        {
            // InitializeComponent must run first so that the ImprovementsBulletList defined in
            // XAML exists before it is filled below.
            InitializeComponent();

            ShowToolbarBackButton = true;

            UseBottomSafeAreaiOS = true;

            Title = Localization.Lang.StimulationIntro_2;

            ImprovementsBulletList.SetStyleAndElements(new List<string>(new string[] 
            {
                Localization.Lang.StimulationIntro_3_Bullet_1,
                Localization.Lang.StimulationIntro_3_Bullet_2
            }), "TextLabelDark", 5);

            ImprovementsBulletList.RowSpacing = 15;
        }

        private void NextButton_Clicked(object sender, EventArgs e)
        {
            // If the page has no container, ParentContainer is null and the click does nothing.
            ParentContainer?.PresentSubPage(new StimulationIntroSubPage4(), SubPageTransition.SlideHorizontal);
        }
    }
}
