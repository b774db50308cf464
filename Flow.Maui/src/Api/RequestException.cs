using System.Net.Http;

namespace Flow.Maui.Api;

/// <summary>
/// The server answered with a status outside 2xx; the body is kept as text for the callers' error parsers.
/// </summary>
public class RequestException : ApiClientException
{
    public string ResponseString { get; }
    public HttpResponseMessage Response { get; }

    public RequestException(string resourceUrl, string responseString, HttpResponseMessage response)
        : base($"Request {resourceUrl} failed: {(int)response.StatusCode} {response.StatusCode} {responseString}", resourceUrl)
    {
        ResponseString = responseString;
        Response = response;
    }
}
