/*
 * Request exception with no extra state; its three constructor arguments go straight to the base.
 */
using System.Net.Http;

namespace Flow.Maui.Api
{
    public class UnauthorizedException : RequestException
    {
        public UnauthorizedException(string resourceUrl, string responseString, HttpResponseMessage response)
            : base(resourceUrl, responseString, response)
        {
        }
    }
}
