/*
 * A rounded frame holding a headset button that opens the shop web page tagged with campaign
 * tracking parameters, runs the opening through the exit warning, and then records the click with
 * the tracking manager.
 */
using System;
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Microsoft.Maui.Controls.Xaml;
namespace Flow.Maui.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
    public partial class HeadsetAdFrame : RoundedBorderFrame
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
    {
        /// <summary>
        /// Left empty, the click handler falls back to the campaign name "HeadsetAdFrame".
        /// </summary>
        public string UtmCampaign { get; set; } = "";

        public HeadsetAdFrame()
        {
            InitializeComponent();
        }

        async void HeadsetInformationButton_Clicked(object sender, EventArgs e)
        {
            // Example: with UtmCampaign unset, the URL ends in utm_campaign=HeadsetAdFrame.
            var utmCampaign = UtmCampaign != "" ? UtmCampaign : "HeadsetAdFrame";
            var url = Lang.WebsiteShopUrl + $"?utm_source=flow_app&utm_medium=app&utm_campaign={utmCampaign}";
            await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
            // Tracking runs only after the awaited exit-warning call returns.
            App.AppManager.TrackingManager.TrackHeadsetInformationClicked();
        }
    }
}
