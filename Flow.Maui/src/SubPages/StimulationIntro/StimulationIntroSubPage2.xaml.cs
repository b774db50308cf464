/*
 * Sets up a titled page with a toolbar back button and a two-item bullet list, and its click
 * handler slides in StimulationIntroSubPage3 horizontally.
 */
using System;
using Flow.Maui.Localization;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages.StimulationIntro;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationIntroSubPage2 : BaseSubPage
{
    public StimulationIntroSubPage2()
    {
        InitializeComponent();

        ShowToolbarBackButton = true;
        UseBottomSafeAreaiOS = true;
        Title = Lang.StimulationIntro_1;

        WhatToExpectBulletList.SetStyleAndElements(new() { Lang.StimulationIntro_2_Bullet_1, Lang.StimulationIntro_2_Bullet_2 }, "TextLabelDark", 5);
        WhatToExpectBulletList.RowSpacing = 15;
    }

    private void NextButton_Clicked(object sender, EventArgs e)
    {
        // When ParentContainer is null, the null-conditional call skips navigation, so the click
        // does nothing instead of throwing.
        ParentContainer?.PresentSubPage(new StimulationIntroSubPage3(), SubPageTransition.SlideHorizontal);
    }
}
