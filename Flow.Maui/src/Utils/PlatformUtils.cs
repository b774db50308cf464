using Microsoft.Maui.Devices;

namespace Flow.Maui.Utils;

public static class PlatformUtils
{
    /// <summary>
    /// Android keeps stimulating through its foreground service and iOS through its Bluetooth
    /// background mode; elsewhere the headset ramps down when the app goes to the background.
    /// </summary>
    public static bool AllowStimulationInBackground()
    {
        return DeviceInfo.Platform == DevicePlatform.Android || DeviceInfo.Platform == DevicePlatform.iOS;
    }

    /// <summary>
    /// Only iOS tells about background stimulation with local notifications (their pause action is
    /// the LocalIOsNotification pause source); Android's foreground service shows its own.
    /// </summary>
    public static bool ShallUseBackgroundStimulationNotifications()
    {
        return DeviceInfo.Platform == DevicePlatform.iOS;
    }

    /// <summary>Android older than 9 (API level 28), the oldest level the app treats apart.</summary>
    public static bool IsOldAndroid()
    {
        return DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major < 9;
    }
}
