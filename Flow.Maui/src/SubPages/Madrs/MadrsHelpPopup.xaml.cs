/*
 * Shows a help sub page with a dark MADRS-coloured toolbar and a bullet list of four localized
 * answer points. It leaves by a vertical slide, either from the close button or when the page
 * disappears, and a shared flag keeps the two paths from dismissing twice.
 */
using Flow.Maui.Localization;
using Flow.Maui.Resources.Styles;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Madrs;

public partial class MadrsHelpPopup : BaseSubPage
{
	/// <summary>
	/// Whichever exit path runs first sets this, and once it is true OnDisappearing does nothing.
	/// </summary>
	private bool isDisappearing = false;

    public MadrsHelpPopup()
    {
        InitializeComponent();

        AllowNativeBackButton = true;
        ShowToolbarStimulationButton = false;
        UseLightToolbarButtons = true;
        ToolbarColor =
            (Color)Application.Current.Resources["MadrsScreenDarkColor"];
        ToolbarDividerColor = (Color)Application.Current.Resources[
            "MadrsScreenDarkColor"];
        ToolbarTextStyle = (Style)Application.Current.Resources[
            "ToolbarTitleLabelLight"];

        SeverityBullets.SetStyleAndElements(new List<string>
            {
                Lang.MadrsHelpPopUp_Answer_2_Point_1,
                Lang.MadrsHelpPopUp_Answer_2_Point_2,
                Lang.MadrsHelpPopUp_Answer_2_Point_3,
                Lang.MadrsHelpPopUp_Answer_2_Point_4
            },
            "TextLabelDark", 5);
    }

    public override void OnDisappearing()
    {
        if (!isDisappearing)
        {
            // Because the flag is set before Dismiss, a repeat call, or one that follows the close
            // button, skips both the base call and a second Dismiss.
            isDisappearing = true;
            base.OnDisappearing();
            Dismiss(SubPageTransition.SlideVertical);
        }
    }

    private async void HelplinesLabel_Tapped(object? sender, EventArgs e)
    {
        // The helplines link is opened through the exit-warning wrapper rather than directly.
        await ExitWarning.ExecuteWithExitWarning(() =>
            BrowserUtils.OpenAsync(Lang.HelplinesUrl),
            false, true
        );
    }

    private void CloseButton_Tapped(object? sender, EventArgs e)
    {
        isDisappearing = true;
        Dismiss(SubPageTransition.SlideVertical);
    }
}
