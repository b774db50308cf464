/*
 * Request exception with no fields of its own; it forwards the URL, response string and response
 * to its base.
 */
using System.Net.Http;

namespace Flow.Maui.Api
{
    public class StimulationLimitExceededException : RequestException
    {
        public StimulationLimitExceededException(string resourceUrl, string responseString, HttpResponseMessage response) :
            base(resourceUrl, responseString, response)
        {
        }
    }
}
