// Stand-in for the Plugin.BLE package (not served here): the Bluetooth LE interfaces the app uses.
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts;

/// <summary>
/// Declares only the Bluetooth LE members the app uses; Plugin.BLE's own interfaces carry more.
/// </summary>
public enum BluetoothState
{
    Unavailable,
    On,
    TurningOff
}

public interface IBluetoothLE
{
    IAdapter Adapter { get; }
    BluetoothState State { get; }
    event EventHandler<BluetoothStateChangedArgs>? StateChanged;
}

public interface IAdapter
{
    event EventHandler<DeviceEventArgs>? DeviceDiscovered;
    event EventHandler<DeviceEventArgs>? DeviceDisconnected;
    event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost;

    bool IsScanning { get; }
    /// <summary>
    /// Read-only here, while Plugin.BLE's adapter lets callers set it.
    /// </summary>
    int ScanTimeout { get; }

    /// <summary>Scans until ScanTimeout (ms) passes, the token is cancelled or scanning is stopped.</summary>
    Task StartScanningForDevicesAsync(Guid[]? serviceUuids = null, Func<IDevice, bool>? deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default);
    Task StopScanningForDevicesAsync();
    Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default);
    Task DisconnectDeviceAsync(IDevice? device);
}

public interface IDevice
{
    Guid Id { get; }
    string Name { get; }
    int Rssi { get; }
    /// <summary>The platform's own device object.</summary>
    object NativeDevice { get; }
    DeviceState State { get; }
    IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
    Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
    Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
}

public interface IService
{
    Guid Id { get; }
    Task<ICharacteristic> GetCharacteristicAsync(Guid id);
}

public interface ICharacteristic
{
    Guid Id { get; }
    /// <summary>The last value read or notified.</summary>
    byte[] Value { get; }
    event EventHandler<CharacteristicUpdatedEventArgs>? ValueUpdated;
    Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default);
    Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
    Task StartUpdatesAsync(CancellationToken cancellationToken = default);
    Task StopUpdatesAsync(CancellationToken cancellationToken = default);
}
