// Stand-in for the Plugin.BLE package (not served here): this machine has no Bluetooth radio, so
// Bluetooth reports itself unavailable, a scan runs its time and finds no device, and connecting
// fails.
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE;

public static class CrossBluetoothLE
{
    public static IBluetoothLE Current { get; } = new NoRadioBluetoothLE();
}

sealed class NoRadioBluetoothLE : IBluetoothLE
{
    public IAdapter Adapter { get; } = new NoRadioAdapter();

    public BluetoothState State => BluetoothState.Unavailable;

    // Without a radio the state never changes.
    public event EventHandler<BluetoothStateChangedArgs>? StateChanged { add { } remove { } }
}

sealed class NoRadioAdapter : IAdapter
{
    CancellationTokenSource? scan;

    // Without a radio no device is ever discovered, disconnected or lost.
    public event EventHandler<DeviceEventArgs>? DeviceDiscovered { add { } remove { } }
    public event EventHandler<DeviceEventArgs>? DeviceDisconnected { add { } remove { } }
    public event EventHandler<DeviceErrorEventArgs>? DeviceConnectionLost { add { } remove { } }

    public bool IsScanning => scan != null;

    public int ScanTimeout { get; set; } = 10000;

    public async Task StartScanningForDevicesAsync(Guid[]? serviceUuids = null, Func<IDevice, bool>? deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
    {
        if (scan != null)
            return;
        var current = scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        try
        {
            await Task.Delay(ScanTimeout, current.Token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            if (scan == current)
                scan = null;
            current.Dispose();
        }
    }

    public Task StopScanningForDevicesAsync()
    {
        var current = scan;
        scan = null;
        current?.Cancel();
        return Task.CompletedTask;
    }

    public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default) =>
        Task.FromException(new DeviceConnectionException($"Cannot connect to {device.Name}: Bluetooth is unavailable."));

    // Nothing can be connected, so there is nothing to disconnect.
    public Task DisconnectDeviceAsync(IDevice? device) => Task.CompletedTask;
}
