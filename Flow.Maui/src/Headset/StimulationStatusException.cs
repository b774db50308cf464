/*
 * Headset exception subtype; callers may pass a message or omit it.
 */
namespace Flow.Maui.Headset
{
	public class StimulationStatusException : HeadsetException
	{
        public StimulationStatusException() { }

        public StimulationStatusException(string message) : base(message) { }
    }
}
