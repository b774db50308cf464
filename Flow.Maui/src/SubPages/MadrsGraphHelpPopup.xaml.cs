/*
 * Help sub-page shown over a dimmed background; it slides away vertically when closed by its
 * button or when it disappears, and opens the helplines link through the exit warning.
 */
using Flow.Maui.Utils;
using Microsoft.Maui.Controls;
using System;

namespace Flow.Maui.SubPages
{
    public partial class MadrsGraphHelpPopup : BaseSubPage
    {
        /// <summary>
        /// Guards dismissal: once set, OnDisappearing skips base handling and Dismiss, so closing
        /// by button doesn't dismiss twice.
        /// </summary>
        bool isDisappearing = false;

        public MadrsGraphHelpPopup()
        {
            InitializeComponent();

            AllowNativeBackButton = true;
            ShowToolbarStimulationButton = true;
            DimBackground = true;
        }

        public override void OnDisappearing()
        {
            if (!isDisappearing)
            {
                isDisappearing = true;
                base.OnDisappearing();                
                Dismiss(Views.SubPageTransition.SlideVertical);
            }
        }

        async void HelplinesLabel_Tapped(object sender, EventArgs e)
        {
            // The browser call is passed to ExitWarning as a delegate rather than run here.
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Localization.Lang.HelplinesUrl), false, true);
        }

        void CloseButton_Tapped(object sender, EventArgs e)
        {
            isDisappearing = true;
            Dismiss(Views.SubPageTransition.SlideVertical);
        }
    }
}
