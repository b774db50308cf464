/*
 * Settings page code. The reading-speed slider is the inverse of the user's text timeout
 * multiplier. Settings are saved when the page disappears. The loaded user profile decides whether
 * the community link is shown. Each tap handler does nothing unless the page is displayed, and
 * then either pushes a sub page onto the parent container or opens a browser URL behind the exit
 * warning.
 */
using System.Diagnostics.CodeAnalysis;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Utils;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;

public partial class SettingsSubPage : BaseSubPage
{
    public SettingsSubPage()
    {
        InitializeComponent();
        
        Title = Lang.Settings_PageTitle;
        ShowToolbarBackButton = true;
        
        // The slider runs opposite to the multiplier: value = Minimum + Maximum − multiplier. With
        // a range of 0.5 to 2, a multiplier of 2 puts the slider at 0.5, so a higher slider value
        // means faster reading and a shorter timeout.
        ReadingSpeedSlider.Value =
            ReadingSpeedSlider.Minimum + ReadingSpeedSlider.Maximum -
            App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier;
        
        LogOutItem.Description = string.Format(Lang.ProfileSubPage_EmailInfo, App.AppManager.UserManager.CurrentUser?.Email);
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        
        // Both callbacks end in UserProfileUpdated, so the community item's visibility is
        // refreshed whichever callback the manager calls.
        App.AppManager.UserManager.LoadUserProfile(UserProfileUpdated, UserProfileReceived);
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();

        // The slider handler only changes the in-memory settings, so this is where those changes
        // get saved when the page goes away.
        App.AppManager.UserManager.SaveUserSettings();
    }

    private void UserProfileReceived(UserProfileResponseModel userProfile, bool? isUpdated)
    {
        // Only an explicit false skips the refresh; both true and null still apply the received
        // profile.
        if (isUpdated == false) return;

        UserProfileUpdated(userProfile);
    }
    
    private void UserProfileUpdated(UserProfileResponseModel userProfile)
    {
        // The link needs the config flag, plus either a StimulatedTime of at least 3600 or at
        // least 5 completed sessions. The item and its separator are toggled together so no stray
        // line is left behind.
        bool showFacebook =
            Config.ShowFacebookCommunityLink && (userProfile.StimulatedTime >= 3600 || userProfile.CompletedSessions >= 5);
        FacebookItem.IsVisible = showFacebook;
        FacebookItemSeparator.IsVisible = showFacebook;
    }
    
    private async void HeadsetAccountItem_Tapped()
    {
        if (!Displayed) return;

        var cachedMainLicense = await App.AppManager.UserManager.MainLicenseResponseCacher.LoadCachedResponse();

        // A license key in the cached response picks the active headset page; a missing response,
        // license or key picks the inactive page.
        if (cachedMainLicense?.License?.Key is not null)
        {
            ParentContainer?.PresentSubPage(new Licensing.HeadsetAccountSubPage(), SubPageTransition.SlideHorizontal);
        }
        else
        {
            ParentContainer?.PresentSubPage(new Licensing.InactiveHeadsetAccountSubPage(), SubPageTransition.SlideHorizontal);
        }
    }

    private void ShopItem_Tapped()
    {
        if (!Displayed) return;

        ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.WebsiteShopUrl + "/?utm_source=flow_app&utm_medium=app&utm_campaign=App_settings"));
    }

    private void ScientificSourcesItem_Tapped()
    {
        if (!Displayed) return;
        
        // The email is escaped for use in the query string. A signed-out user with no email sends
        // an empty u parameter.
        var utm_parameters =
            $"?utm_source=flow_app&utm_medium=app&utm_campaign=app_sources&u={Uri.EscapeDataString(App.AppManager.UserManager.CurrentUser?.Email ?? string.Empty)}&a={AppInfo.PackageName}";
        var url = Config.SourcesUrl.Value + utm_parameters;
        
        ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url));
    }
    
    private void CertificationsItem_Tapped()
    {
        if (!Displayed) return;
        
        ParentContainer?.PresentSubPage(new CertificationsSubPage(), SubPageTransition.SlideHorizontal);
    }
    
    private void ClinicItem_Tapped()
    {
        if (!Displayed) return;
        
        ParentContainer?.PresentSubPage(new ClinicConnection.ClinicConnectionsSubPage(), SubPageTransition.SlideHorizontal);
    }

    private void FacebookItem_Tapped()
    {
        if (!Displayed) return;
        
        ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync("https://community.example/groups/app-community/"));
    }

    private void HelplinesItem_Tapped()
    {
        if (!Displayed) return;
        
        ParentContainer?.PresentSubPage(new HelpLinesSubPage(), SubPageTransition.SlideHorizontal);
    }

    private void SupportItem_Tapped()
    {
        if (!Displayed) return;
        
        var utm_paramters = $"?utm_source=flow_app&utm_medium=app&utm_campaign=App_ProfilePage";
        var url = Config.ContactUsUrl.Value + utm_paramters;
        
        // This is the only link opened with generateSsoToken set.
        ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(url), generateSsoToken: true);
    }

    private void ReadingSpeedSlider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Uses the same inversion as the constructor, so the saved multiplier and the slider
        // position convert back and forth without drift.
        var textTimeoutMultiplier = ReadingSpeedSlider.Minimum + ReadingSpeedSlider.Maximum - ReadingSpeedSlider.Value;
        App.AppManager.UserManager.CurrentUserSettings.TextTimeoutMultiplier = (float) textTimeoutMultiplier;
    }

    private void PrivacyPolicyItem_Tapped()
    {
        if (!Displayed) return;
        
        // The privacy URL is the API base plus a path ending in the current app language.
        ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(App.AppManager.ApiUrlBase + "app/sign_up/privacy/" + App.AppManager.Language));
    }

    private void LogOutItem_Tapped()
    {
        if (!Displayed) return;

        try
        {
            App.AppManager.UserManager.LogoutUser();
        }
        catch (UserIsStimulatingException)
        {
            // LogoutUser throws this while a stimulation is running, and the user sees an alert
            // instead of being logged out.
            Alert.ShowSafe(Lang.ProfileSubPage_Logout_not_possible, Lang.ProfileSubPage_Logout_not_possible_Title,
                null);
        }
    }

    private void DeleteAccountItem_Tapped()
    {
        if (!Displayed) return;

        ParentContainer?.PresentSubPage(new DeleteAccountSubPage(), SubPageTransition.SlideHorizontal);
    }
}
