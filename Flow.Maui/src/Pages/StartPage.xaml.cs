/*
 * Start screen that sends users to login, or to account creation through onboarding when
 * Config.ShowOnboarding is set. A hidden counter on the slogan opens a debug menu.
 */
#nullable disable
using System;
using System.Diagnostics.CodeAnalysis;
using Flow.Maui.Pages.DebugPage;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Pages;

public partial class StartPage : BasePage
{

    #region Fields

    private int sloganClickCount;

    #endregion

    #region Constructor

    public StartPage()
    {
        InitializeComponent();

        HideTopNavigationBar();
        // Empty title so pages pushed from here show no text beside their back arrow.
        Microsoft.Maui.Controls.NavigationPage.SetBackButtonTitle(this, "");
    }

	#endregion

	#region Methods

	protected override void OnAppearing()
    {
        base.OnAppearing();
        DebugLabel.Text = Config.MainApiUrl + Environment.NewLine + AppInfo.PackageName;
        // The label gets its text but is then taken out of the layout, so it is not shown.
        Stack.Children.Remove(DebugLabel);
    }

	#endregion

	#region Events

	private void LoginButton_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new LoginPage());
    }

    private void CreateAccountButton_Clicked(object sender, EventArgs e)
    {
        if (Config.ShowOnboarding)
        {
            Navigation.PushAsync(new OnboardingPage());
        }
        else
        {
            Navigation.PushAsync(new CreateAccountPage());
        }
    }

    private void Slogan_Clicked(object sender, EventArgs e)
    {
        sloganClickCount++;
        // Taps 1 to 4 do nothing; the fifth opens the menu and resets the count to zero.
        if (sloganClickCount >= 5)
        {
            Navigation.PushAsync(new DebugMenuPage());
            sloganClickCount = 0;
        }
    }

	#endregion
}
