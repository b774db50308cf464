// Stand-in for the Plugin.BLE package (not served here): device state and advertisement record.
namespace Plugin.BLE.Abstractions;

public enum DeviceState
{
    Disconnected,
    Connected
}

/// <summary>One record of a device's advertisement; the app only walks through them.</summary>
public class AdvertisementRecord
{
}
