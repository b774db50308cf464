/*
 * Headset exception subtype with a default and a message constructor.
 */
namespace Flow.Maui.Headset
{
    public class InvalidCharateristicValue : HeadsetException
    {
        public InvalidCharateristicValue() { }

        public InvalidCharateristicValue(string message) : base(message) { }
    }
}
