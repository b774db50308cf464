/*
 * API client exception that wraps an inner exception with a message and resource URL.
 */
using System;

namespace Flow.Maui.Api
{
    public class NetworkException : ApiClientException
    {
        public NetworkException(string message, string resourceUrl, Exception inner) : base(message, resourceUrl, inner)
        {
        }
    }
}
