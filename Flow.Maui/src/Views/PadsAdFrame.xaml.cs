/*
 * An ad frame whose button opens the pads ordering page once the exit warning lets it.
 */
using System;
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Microsoft.Maui.Controls.Xaml;
namespace Flow.Maui.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PadsAdFrame : RoundedBorderFrame
    {
        public string UtmCampaign { get; set; } = "";

        public PadsAdFrame()
        {
            InitializeComponent();
        }

        async void OrderPadsButton_Clicked(object sender, EventArgs e)
        {
            // An empty UtmCampaign falls back to "PadsAdFrame" as the campaign name.
            var utmCampaign = UtmCampaign != "" ? UtmCampaign : "PadsAdFrame";
            // The tracking query follows a '?', e.g. campaign "Home" ends the link with
            // utm_source=flow_app&utm_medium=app&utm_campaign=Home.
            var url = Lang.WebsitePadsUrl + $"?utm_source=flow_app&utm_medium=app&utm_campaign={utmCampaign}";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
        }
    }
}
