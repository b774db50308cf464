/*
 * Sixth stimulation-intro step: shows a localized title and two-item bullet list, and its click
 * handler asks the hosting container to slide in the seventh step.
 */
using Flow.Maui.Views;
using Microsoft.Maui.Controls;

namespace Flow.Maui.SubPages.StimulationIntro;

public partial class StimulationIntroSubPage6 : BaseSubPage {
    public StimulationIntroSubPage6() {
        InitializeComponent();

        ShowToolbarBackButton = true;
        UseBottomSafeAreaiOS = true;
        Title = Localization.Lang.StimulationIntro_5;

        // Runs after InitializeComponent, since WhatToDoBulletList is only assigned by that call.
        this.WhatToDoBulletList.SetStyleAndElements([Localization.Lang.StimulationIntro_6_Bullet_1, Localization.Lang.StimulationIntro_6_Bullet_2], "TextLabelDark", 5);
        this.WhatToDoBulletList.RowSpacing = 15;
    }

    private void NextButton_Clicked(object sender, System.EventArgs e) {
        // Without a ParentContainer the click does nothing; each click builds a new seventh page.
        ParentContainer?.PresentSubPage(new StimulationIntroSubPage7(), SubPageTransition.SlideHorizontal);
    }
}
