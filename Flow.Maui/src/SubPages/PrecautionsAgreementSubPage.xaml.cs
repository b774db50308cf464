/*
 * Shows a localized precautions page with two bulleted lists and makes the user accept before
 * continuing. The Next button starts disabled and tracks the acceptance checkbox, which can be
 * toggled directly or through its label. Clicking Next, when a parent container exists and the box
 * is checked, slides to the warnings agreement subpage.
 */
using System;
using System.Collections.Generic;
using Flow.Maui.Localization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.SubPages;

public partial class PrecautionsAgreementSubPage : BaseSubPage
{
    public PrecautionsAgreementSubPage()
    {
        InitializeComponent();

        Title = Lang.Precautions_Title;

        // Stays disabled until the checked-changed handler enables it.
        NextButton.IsEnabled = false;

        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;
        
        CautionsList.SetStyleAndElements(new List<string>
        {
            Lang.Precautions_Caution_Bullet_1,
            Lang.Precautions_Caution_Bullet_2,
            Lang.Precautions_Caution_Bullet_3
        }, "TextLabelDark", 15);
        
        PrecautionsList.SetStyleAndElements(new List<string>
        {
            Lang.Precautions_Precaution1,
            Lang.Precautions_Precaution2,
            Lang.Precautions_Precaution3,
            Lang.Precautions_Precaution4,
            Lang.Precautions_Precaution5,
            Lang.Precautions_Precaution6,
            Lang.Precautions_Precaution7,
            Lang.Precautions_Precaution8,
            Lang.Precautions_Precaution9
        }, "TextLabelBlack", 5);
        
        AcceptPolicyCheckBox.Color = (Color)Application.Current!.Resources["FlowBlueLightColor"];
    }

    private async void NextButton_OnClicked(object sender, EventArgs e)
    {
        // With no parent container there is nothing to present into, so the click does nothing.
        if (ParentContainer == null)
            return;

        // Navigation still requires the box to be checked, whatever the button's enabled state.
        if (AcceptPolicyCheckBox.IsChecked)
        {
            await ParentContainer.PresentSubPage(new WarningsAgreementSubPage(), Views.SubPageTransition.SlideHorizontal);
        }

    }
    private void OnCheckBoxLabelClicked(object sender, EventArgs e)
    {
        var checkboxState = AcceptPolicyCheckBox.IsChecked;
        // Setting IsChecked raises CheckedChanged, so label taps also update the Next button.
        AcceptPolicyCheckBox.IsChecked = !checkboxState;
    }
    private void AcceptPolicyCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
    }
}
