/*
 * Shows the warning and "don't" lists, and makes the user tick a checkbox before the Next button
 * is enabled. On Next, it records the terms-of-use agreement and reads the cached next-stimulation
 * response. That response decides between the simple and the sequence headset preparation page,
 * which is presented with the current stimulation session. The page then asks its container to
 * dismiss this page and the precautions and headset-information pages.
 */
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Views;
using Microsoft.Maui.Controls;

namespace Flow.Maui.SubPages;

public partial class WarningsAgreementSubPage : BaseSubPage
{
    public WarningsAgreementSubPage()
    {
        InitializeComponent();

        Title = Lang.Warnings_Title;
        // Starts disabled; AcceptPolicyCheckBox_CheckedChanged is what enables it once the box is
        // ticked.
        NextButton.IsEnabled = false;

        ShowToolbarBackButton = true;
        ShowToolbarStimulationButton = false;

        WarningsList.SetStyleAndElements(new List<string>()
        {
            Lang.Warnings_Warning1,
            Lang.Warnings_Warning2,
            Lang.Warnings_Warning3,
            Lang.Warnings_Warning4,
            Lang.Warnings_Warning5
        }, "TextLabelDark", 15);

        DontsList.SetStyleAndElements(new List<string>()
        {
            Lang.Warnings_Dont1,
            Lang.Warnings_Dont2,
            Lang.Warnings_Dont3,
            Lang.Warnings_Dont4,
            Lang.Warnings_Dont5,
            Lang.Warnings_Dont6,
            Lang.Warnings_Dont7,
            Lang.Warnings_Dont8
            
        }, "TextLabelBlack", 5);

        AcceptPolicyCheckBox.Color = (Color) Application.Current.Resources["FlowBlueLightColor"];
    }

    private async void NextButton_OnClicked(object sender, EventArgs e)
    {
        // An unticked box means the click does nothing, so no agreement is ever recorded without
        // consent.
        if (AcceptPolicyCheckBox.IsChecked)
        {
            NextButton.IsActivityIndicatorVisible = true;

            await App.AppManager.UserManager.SetAgreement(AgreementType.TermsOfUse);
            
            var nextStimulationTimes = await App.AppManager.UserManager.NextStimulationCacher.LoadCachedResponse();
            // Rechecked after each await, because the container can be gone by then and navigation
            // must stop.
            if(ParentContainer == null) return;
            
            // A null cached response or a null IsShortWizard both fall through to the sequence
            // page, starting at step 0.
            if(nextStimulationTimes?.IsShortWizard ?? false)
            {
                await ParentContainer.PresentSubPage(new Headset.PrepareHeadsetSimpleSubPage()
                {
                    StimulationSession = App.AppManager.CurrentStimulationSession
                },SubPageTransition.SlideHorizontal);
            }
            else
            {
                await ParentContainer.PresentSubPage(new Headset.PrepareHeadsetSequenceSubPage(0)
                {
                    StimulationSession = App.AppManager.CurrentStimulationSession
                },SubPageTransition.SlideHorizontal);
            }
                
            if(ParentContainer == null) return;
            // Runs after the new page is presented, so the agreement pages are removed from
            // underneath it.
            await ParentContainer.DismissPageTypes(
                new[]
                {
                    typeof(WarningsAgreementSubPage),
                    typeof(PrecautionsAgreementSubPage),
                    typeof(HeadsetInformationSubPage),
                },
                SubPageTransition.SlideHorizontal);
        }
    }

    private void OnCheckBoxLabelClicked(object sender, EventArgs e)
    {
        bool newState = AcceptPolicyCheckBox.IsChecked;
        // Setting IsChecked raises CheckedChanged, so a label tap also updates NextButton.
        AcceptPolicyCheckBox.IsChecked = !newState;
    }
    private void AcceptPolicyCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
    }
}
