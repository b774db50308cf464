/*
 * Keeps a permission label current for as long as the page is visible, and wires the buttons to
 * permission requests, the system settings screen, a test notification and the app's permission
 * prompts. OnAppearing starts a loop that re-reads the permission about once a second, and
 * OnDisappearing ends it by clearing a flag the loop checks. The buttons act independently of the
 * loop.
 */
using System.Text;
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Microsoft.Maui.ApplicationModel;
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Flow.Maui.Pages.DebugPage;

public partial class NotificationDebugPage : ContentPage
{
    /// <summary>
    /// This flag is shared by the polling loop and StopPollingPermissions. Clearing it ends the
    /// loop at its next check, which can be up to a second later.
    /// </summary>
    private bool shallPollPermissions = false;

    /// <summary>
    /// Incremented each time polling starts, so a loop from an earlier start stops at its next check.
    /// </summary>
    private int pollGeneration = 0;

    public NotificationDebugPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        this.StartPollingPermission();
    }

    protected override void OnDisappearing()
    {
        this.StopPollingPermissions();
    }

    private async void StartPollingPermission()
    {
        this.shallPollPermissions = true;
        int generation = ++this.pollGeneration;
        while (this.shallPollPermissions && generation == this.pollGeneration)
        {
            // CheckPermission is async void and is not awaited here. Each tick starts a new query,
            // and the label changes whenever that query completes.
            this.CheckPermission();
            await Task.Delay(1000);
        }
    }

    private void StopPollingPermissions()
    {
        this.shallPollPermissions = false;
    }

    private async void CheckPermission()
    {
        SettingsDetector detector = new SettingsDetector();

        NotificationPermission permission = await detector.AreLocalNotificationsEnabled();
        this.PermissionLabel.Text = $"Permission: {permission}";
    }

    private async void AskPermission_Clicked(object sender, EventArgs e)
    {
        SettingsDetector detector = new SettingsDetector();
        await detector.AskLocalNotificationPermission();
    }

    private void ShowSettings_Clicked(object sender, EventArgs e)
    {
        AppInfo.ShowSettingsUI();
    }

    private async void CreateNotification_Clicked(object sender, EventArgs e)
    {
        // The id comes from the first four ASCII bytes of a fixed string, so every tap uses the
        // same NotificationId.
        byte[] idBytes = Encoding.ASCII.GetBytes("DebugNotification");
        int integerId = BitConverter.ToInt32(idBytes, 0);

        // The notification is due three seconds after the tap, by local time. It uses the highest
        // priority the request exposes on each platform.
        NotificationRequest notification = new NotificationRequest
        {
            NotificationId = integerId,
            Title = "Debug notification",
            Description = "Debug notification",
            Schedule = new NotificationRequestSchedule
            {
                NotifyTime = DateTime.Now + TimeSpan.FromSeconds(3),
            },
            Android = new AndroidOptions
            {
                IconSmallName = new AndroidIcon("flow_white_icon"),
                ChannelId = "flow-app-channel",
                Priority = AndroidPriority.Max
            },
            iOS = new iOSOptions
            {
                Priority = iOSPriority.TimeSensitive
            }
        };

        await LocalNotificationCenter.Current.Show(notification);
    }

    private async void StimulationPermissionDialog_Clicked(object sender, EventArgs e)
    {
        // All three dialog handlers make this same call and differ only in the localized text they
        // pass.
        await App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_stimulation, false);
    }

    private async void ReminderPermissionDialog_Clicked(object sender, EventArgs e)
    {
        await App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_reminders, false);
    }

    private async void ClinicPermissionDialog_Clicked(object sender, EventArgs e)
    {
        await App.AppManager.NotificationManager.AttemptAskForPermission(Lang.Permission_notfications_clinic, false);
    }
}
