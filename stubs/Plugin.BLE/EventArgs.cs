// Stand-in for the Plugin.BLE package (not served here): the arguments of its events.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs;

public class DeviceEventArgs : System.EventArgs
{
    public IDevice Device { get; set; } = null!;
}

public class DeviceErrorEventArgs : DeviceEventArgs
{
}

public class CharacteristicUpdatedEventArgs : System.EventArgs
{
    public ICharacteristic Characteristic { get; set; } = null!;
}

public class BluetoothStateChangedArgs : System.EventArgs
{
    public BluetoothState NewState { get; set; }
}
