using Android.App;
using Android.OS;
using Android.Provider;
using Microsoft.Maui.ApplicationModel;
using Flow.Maui.Localization;
using RequestPermissions = Android.Manifest.Permission;
using BuildVersionCodes = Android.OS.BuildVersionCodes;
using Application = Android.App.Application;
using ApplicationContext = Android.Content.Context;
using Settings = Android.Provider.Settings;
using InputMethods = Android.Provider.Settings.Secure;
using AndroidX.Core.App;
using Android.Content;

namespace Flow.Maui.Utils;

public class SettingsDetector
{
    private bool IsLocationEnabledApiLevel28And29()
    {
        Android.Locations.LocationManager locationManager = (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(ApplicationContext.LocationService)!;
        return locationManager == null || locationManager.IsLocationEnabled;
    }

    private bool IsLocationEnabledApiLevel27AndOlder()
    {
        int locationMode;
        bool enabled;
        try
        {
            locationMode = Settings.Secure.GetInt(Application.Context.ContentResolver, Settings.Secure.LocationMode);
            enabled = locationMode != 0;
        }
        catch (Settings.SettingNotFoundException e)
        {
            Console.WriteLine(e);
            enabled = true;
        }

        return enabled;
    }

    public async Task<PermissionStatus> CheckBlePermissionStatus()
    {
        if ((int)Build.VERSION.SdkInt < 31)
        {
            // -----
            // Weird error, we need to check if location is turned on. 
            // If not, we get this exception system when we try to scan:
            // Plugin.BLE.Abstractions.Exceptions.BluetoothPermissionException: Insufficient permission to perform a scan (Missing permission android.permission.BLUETOOTH_SCAN; Caller needs to hold android.Manifest.permission#BLUETOOTH_SCAN permission and android.permission.ACCESS_FINE_LOCATION permission and an active user to get scan results; Caller must have location services enabled; Caller must have location access)
            // I read that ACCESS_FINE_LOCATION should be enough, but it's not.
            // We don't actually need the location, but if we remove it it throws the above exception.
            // -----
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                if (!IsLocationEnabledApiLevel28And29())
                    return PermissionStatus.Denied;
            }
            else
            {
                if (!IsLocationEnabledApiLevel27AndOlder())
                    return PermissionStatus.Denied;
            }

            // Apparently this is needed for devices before api 31.
            return await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        }
        else
        {
            return await Permissions.CheckStatusAsync<BlePermission>();
        }
    }

    public async Task<PermissionStatus> RequestBlePermission()
    {
        if (NeedLocationPermissionForBle())
        {
            return await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }
        else
        {
            return await Permissions.RequestAsync<BlePermission>();
        }
    }

    public bool NeedLocationPermissionForBle()
    {
        return (int)Build.VERSION.SdkInt < 31;
    }

    public string GetLocationDeniedMessage()
    {
        if ((int)Build.VERSION.SdkInt < 31)
        {
            bool locationEnabled = (int)Build.VERSION.SdkInt >= 28 ?
            IsLocationEnabledApiLevel28And29() : IsLocationEnabledApiLevel27AndOlder();

            return locationEnabled ? Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_location_permissions : Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_location_information;
        }
        else
        {
            return Lang.HeadsetConnectModal_CanStartScanning_The_app_needs_bluetooth;
        }
    }

    public Task<NotificationPermission> AreLocalNotificationsEnabled()
    {
        NotificationManagerCompat notificationManager = NotificationManagerCompat.From(Android.App.Application.Context);
        bool notificationsEnabled = notificationManager.AreNotificationsEnabled();

        return Task.FromResult(notificationsEnabled ? NotificationPermission.Authorized : NotificationPermission.Denied);
    }

    public async Task<bool> AskLocalNotificationPermission()
    {
        PermissionStatus postNotificationsStatus = await Permissions.RequestAsync<PostNotificationPermission>();

        return postNotificationsStatus == PermissionStatus.Granted;
    }
}

public class BlePermission : Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
    {
        (RequestPermissions.BluetoothScan, true),
        (RequestPermissions.BluetoothConnect, true),
    }.ToArray();
}

public class PostNotificationPermission : Permissions.BasePlatformPermission
{
    public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new List<(string androidPermission, bool isRuntime)>
    {
        (RequestPermissions.PostNotifications, true),
    }.ToArray();
}
