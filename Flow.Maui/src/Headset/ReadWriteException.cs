/*
 * A HeadsetException kind that always needs a message, optionally with an inner exception.
 */
using System;

namespace Flow.Maui.Headset
{
    public class ReadWriteException : HeadsetException
    {
        public ReadWriteException(string message) : base(message) { }

        public ReadWriteException(string message, Exception innerException) : base(message, innerException) { }
    }
}
