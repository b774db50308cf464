using Flow.Maui.Headset;

namespace Flow.Maui.Services.Devices;

public interface IFlowDeviceService
{
    FlowDevice? ConnectedDevice { get; }
    IEnumerable<FlowDevice> RegisteredDevices { get; }
}

/// <summary>
/// The app's one headset (App.AppManager.Headset); its serial number is empty until it has been connected.
/// </summary>
public class FlowDeviceService(BaseHeadset headset) : IFlowDeviceService
{
    private readonly FlowDevice device = new(headset);

    public FlowDevice? ConnectedDevice => device;

    public IEnumerable<FlowDevice> RegisteredDevices => [device];
}

public class FlowDevice(BaseHeadset headset)
{
    public string? SerialNumber => headset.DeviceSerialNumber;

    /// <summary>Marks a connected headset.</summary>
    public string Indicator => headset.IsConnected ? "●" : "";
}
