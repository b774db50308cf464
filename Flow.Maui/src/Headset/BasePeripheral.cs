/*
 * A peripheral's Id and Rssi as plain settable properties, with no logic.
 */
namespace Flow.Maui.Headset
{
    public class BasePeripheral
    {
        public string Id { get; set; }

        public int Rssi { get; set; }
    }
}
