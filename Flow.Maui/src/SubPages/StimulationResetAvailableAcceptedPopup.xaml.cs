/*
 * A dimmed subpage with the native back button disabled that slides away vertically when it
 * disappears or when OK is clicked; a shared flag keeps dismissal to one run.
 */
using System;
using Microsoft.Maui.Controls;
using Flow.Maui.Managers;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;
public partial class StimulationResetAvailableAcceptedPopup : BaseSubPage
{
    /// <summary>
    /// Set by either dismissal path; once true, OnDisappearing returns without dismissing again.
    /// </summary>
    bool isDisappearing = false;
    
	public StimulationResetAvailableAcceptedPopup()
	{
        InitializeComponent();
		AllowNativeBackButton = false;
        DimBackground = true;
        ShowToolbarStimulationButton = false;
    }
    
    public override void OnDisappearing()
    {
        #region Prevent dismissing the subpage twice
        
        if (isDisappearing) return;
        isDisappearing = true;
        
        #endregion
        
        base.OnDisappearing();
        Dismiss(SubPageTransition.SlideVertical);
    }
    
    void OkButton_Clicked(object sender, EventArgs e)
    {
        // Set before Dismiss so a following OnDisappearing returns early.
        isDisappearing = true;
        Dismiss(SubPageTransition.SlideVertical);
        // Only this OK path reports the popup as no longer presenting; OnDisappearing does not.
        App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.StimulationResetAvailable);
    }
}
