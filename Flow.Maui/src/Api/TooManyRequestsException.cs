/*
 * Request exception that adds nothing to its base; its constructor arguments pass straight
 * through.
 */
using System.Net.Http;

namespace Flow.Maui.Api;

public class TooManyRequestsException : RequestException
{
    public TooManyRequestsException(string resourceUrl, string responseString, HttpResponseMessage response) :
        base(resourceUrl, responseString, response)
    {
        
    }
}
