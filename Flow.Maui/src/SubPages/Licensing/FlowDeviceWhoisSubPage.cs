using Flow.Maui.Services.Devices;

namespace Flow.Maui.SubPages.Licensing;

/// <summary>Tells which headset a device entry stands for: its serial number.</summary>
public class FlowDeviceWhoisSubPage : BaseSubPage
{
    public FlowDeviceWhoisSubPage(IFlowDeviceService flowDeviceService)
    {
        Content = new Label
        {
            Text = flowDeviceService.ConnectedDevice?.SerialNumber,
            Style = (Style)Application.Current!.Resources["TextLabelBlack"],
        };
    }
}
