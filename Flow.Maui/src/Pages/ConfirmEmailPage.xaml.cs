/*
 * Keeps the user on a waiting page until the current user's email is confirmed, then moves to the
 * privacy agreement page. The page checks right away when it appears, then every three seconds
 * through a timer. Polling stops when the page disappears or when a check sees the address
 * confirmed. A flag stops a new check from starting while one is still pending. The user can also
 * resend the confirmation email or log out.
 */
using System.Timers;
using Flow.Maui.Localization;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;
using Page = Microsoft.Maui.Controls.Page;
using Timer = System.Timers.Timer;

namespace Flow.Maui.Pages;

public partial class ConfirmEmailPage : BasePage
{
    /// <summary>
    /// A new timer is created on each appearance.
    /// </summary>
    private Timer? timer;
	private bool wasRequestSent;

	public ConfirmEmailPage()
	{
		InitializeComponent();
		NavigationPage.SetBackButtonTitle(this, "");
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // A null current user leaves the email placeholder empty.
        DescriptionLabel.Text = string.Format(Lang.Confirmation_Email_Page_description, App.AppManager.UserManager.CurrentUser?.Email);

		On<iOS>().SetUseSafeArea(true);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Checks once at once, because the timer's first tick only comes after 3000 ms.
        CheckIsEmailConfirmed(null, null);
        SetTimer();
    }

    protected override void OnDisappearing()
    {
        StopTimer();
        base.OnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        // Android disable back button
        return true;
    }

    private void SetTimer()
    {
        timer = new Timer(3000);
        timer.Elapsed += CheckIsEmailConfirmed;
        timer.AutoReset = true;
        timer.Enabled = true;
    }

    private void StopTimer()
	{
        // Because of the Enabled check, a second call does nothing, such as OnDisappearing after a
        // confirmed check has already stopped the timer.
        if (timer?.Enabled == true)
        {
            timer.Enabled = false;
            timer.Dispose();
        }
	}

    private async void ResendEmail_Clicked(object sender, EventArgs e)
    {
        try
        {
            await App.AppManager.UserManager.ResendEmailConfirmation();
            await DisplayAlert(Lang.ConfirmEmailPage_Resend_success_title, Lang.ConfirmEmailPage_Resend_Success, Lang.Alert_close);
        }
        catch (Exception ex)
        {
            await Alert.ShowFromException(ex);
        }
    }

    private void LogoutButton_Clicked(object sender, EventArgs e)
    {
        App.AppManager.UserManager.LogoutUser();
	}

	private async void CheckIsEmailConfirmed(object? source, ElapsedEventArgs? e)
	{
        // Skips a tick while an earlier update is still awaited, so requests don't pile up when
        // the server takes longer than three seconds.
        if (!wasRequestSent)
        {
			wasRequestSent = true;
	        await App.AppManager.UserManager.UpdateUserData();
			wasRequestSent = false;
	        
	        if (App.AppManager.UserManager.IsEmailAddressConfirmed)
	        {
	            StopTimer();
	            // Elapsed runs off the UI thread, so navigation goes through the app's dispatcher.
	            App.Instance.Dispatcher.Dispatch(async () => { await App.PageController.ShowPage(new PrivacyAgreementPage()); });
	        }
        }
	}
}
