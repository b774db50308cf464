/*
 * Headset exception subtype; constructors either take a message or none.
 */
namespace Flow.Maui.Headset
{
    public class NoUserDetectedException : HeadsetException
    {
        public NoUserDetectedException() { }

        public NoUserDetectedException(string message) : base(message) { }
    }
}
