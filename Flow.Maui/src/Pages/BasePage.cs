using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;
using Page = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page;

namespace Flow.Maui.Pages;

/// <summary>
/// Base of the app's full-screen pages. Like BaseSubPage it can keep its content clear of the iOS
/// home indicator: when UseBottomSafeAreaiOS is set, the bottom safe-area inset becomes the page's
/// bottom padding whenever iOS reports new insets.
/// </summary>
public class BasePage : ContentPage
{
    public static readonly BindableProperty UseBottomSafeAreaiOSProperty =
        BindableProperty.Create(nameof(UseBottomSafeAreaiOS), typeof(bool), typeof(BasePage), false);

    public bool UseBottomSafeAreaiOS
    {
        get => (bool)GetValue(UseBottomSafeAreaiOSProperty);
        set => SetValue(UseBottomSafeAreaiOSProperty, value);
    }

    protected void HideTopNavigationBar()
    {
        NavigationPage.SetHasNavigationBar(this, false);
    }

    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // Only iOS sets SafeAreaInsets.
        if (propertyName == "SafeAreaInsets" && UseBottomSafeAreaiOS)
        {
            Padding = new Thickness(Padding.Left, Padding.Top, Padding.Right, Page.SafeAreaInsets(On<iOS>()).Bottom);
        }
    }
}
