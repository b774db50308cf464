/*
 * Headset exception subtype with a default and a message constructor.
 */
namespace Flow.Maui.Headset
{
	public class ChargerConnectedException : HeadsetException
    {
        public ChargerConnectedException() { }

        public ChargerConnectedException(string message) : base(message) { }
    }
}
