/*
 * Firmware update exceptions; CrossDfuDevice throws DfuDeviceNotDiscoveredException when discovery
 * of the DFU device times out.
 */
namespace Flow.Maui.Headset
{
    public class FirmwareUpdateException : HeadsetException
    {
        public FirmwareUpdateException(string message) : base(message)
        {
        }
    }

    public class DfuDeviceNotDiscoveredException : FirmwareUpdateException
    {
        public DfuDeviceNotDiscoveredException(string message) : base(message)
        {
        }
    }
}
