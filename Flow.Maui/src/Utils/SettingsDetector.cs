#if !ANDROID
using Flow.Maui.Localization;

namespace Flow.Maui.Utils;

/// <summary>
/// The plain net10.0 platform asks for no runtime permission: Bluetooth and local notifications
/// are always allowed. Android has its own SettingsDetector (SettingsDetector.Android.cs).
/// </summary>
public class SettingsDetector
{
    public Task<PermissionStatus> CheckBlePermissionStatus()
    {
        return Task.FromResult(PermissionStatus.Granted);
    }

    public Task<PermissionStatus> RequestBlePermission()
    {
        return Task.FromResult(PermissionStatus.Granted);
    }

    public bool NeedLocationPermissionForBle()
    {
        return false;
    }

    public string GetLocationDeniedMessage()
    {
        return Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_bluetooth;
    }

    public Task<NotificationPermission> AreLocalNotificationsEnabled()
    {
        return Task.FromResult(NotificationPermission.Authorized);
    }

    public Task<bool> AskLocalNotificationPermission()
    {
        return Task.FromResult(true);
    }
}
#endif
