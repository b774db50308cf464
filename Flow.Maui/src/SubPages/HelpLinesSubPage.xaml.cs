/*
 * Gives the helplines sub-page a localized title and enables both back buttons, and the link
 * button opens the localized helplines URL in a browser.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.SubPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HelpLinesSubPage
{
    public HelpLinesSubPage()
    {
        InitializeComponent();

        Title = Lang.Menu_Helplines;
        AllowNativeBackButton = true;
        ShowToolbarBackButton = true;
    }

    private async void OpenLinkButton_Clicked(object sender, EventArgs e)
    {
        // Opening goes through ExitWarning with showWarning set to false.
        await ExitWarning
            .ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.HelplinesUrl), showWarning: false);
    }
}
