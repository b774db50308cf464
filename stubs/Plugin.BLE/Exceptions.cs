// Stand-in for the Plugin.BLE package (not served here): the error a failed connection gives.
namespace Plugin.BLE.Abstractions.Exceptions;

public class DeviceConnectionException : Exception
{
    public DeviceConnectionException(string message) : base(message)
    {
    }
}
