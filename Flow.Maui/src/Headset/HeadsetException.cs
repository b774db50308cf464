/*
 * Base of ReadWriteException; its three constructors hand the message and inner exception straight
 * to Exception.
 */
using System;

namespace Flow.Maui.Headset
{
    public class HeadsetException : Exception
    {
        public HeadsetException() { }

        public HeadsetException(string message) : base(message) { }

        public HeadsetException(string message, Exception innerException) : base(message, innerException) { }
    }
}
