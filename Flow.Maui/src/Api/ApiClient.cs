using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Flow.Maui.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Flow.Maui.Api;

/// <summary>
/// Sends one request per call to apiUrl + ApiVersion + "/" + the relative path, with the auth token
/// when set, and turns the reply into T or into one of the ApiClientException kinds.
/// </summary>
public class ApiClient
{
    protected static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20);

    public delegate void ApiRequestErrorEventHandler(RequestException exception);
    public delegate void UnauthorizedErrorEventHandler(UnauthorizedException exception);

    /// <summary>
    /// Raised for a failed status that has no exception kind of its own (not 401, 429 or 503).
    /// </summary>
    public event ApiRequestErrorEventHandler? ApiRequestError;
    public event UnauthorizedErrorEventHandler? UnauthorizedError;

    public string? AuthToken { get; set; }

    /// <summary>
    /// Read on every request, so a subclass may set it after this constructor.
    /// </summary>
    protected string ApiVersion { get; set; } = "";

    private readonly string apiUrl;
    private readonly HttpClient httpClient = new() { Timeout = Timeout.InfiniteTimeSpan };
    private TimeSpan timeout = DefaultTimeout;

    public ApiClient(string apiUrl)
    {
        this.apiUrl = apiUrl;
    }

    protected void SetTimeout(TimeSpan timeout)
    {
        this.timeout = timeout;
    }

    /// <summary>
    /// GET sends data as query parameters; POST and PUT send it as a JSON body (none when null).
    /// </summary>
    protected async Task<T> PerformRequest<T>(string resourceUrl, string method, object? data = null)
    {
        HttpResponseMessage response;
        string responseString;

        if (ApiClientStubs.HasStub(resourceUrl))
        {
            response = new HttpResponseMessage(ApiClientStubs.GetStatusCode(resourceUrl));
            responseString = ApiClientStubs.GetResponse(resourceUrl);
        }
        else
        {
            var url = apiUrl + ApiVersion + "/" + resourceUrl;
            HttpContent? content = null;
            if (method == RequestMethod.GET && data != null)
            {
                var query = JObject.FromObject(data).Properties()
                    .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Value.ToString()));
                url += (url.Contains('?') ? "&" : "?") + string.Join("&", query);
            }
            else if (data != null)
            {
                content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }

            using var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
            if (!string.IsNullOrEmpty(AuthToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Token", AuthToken);
            }

            try
            {
                using var cancellation = new CancellationTokenSource(timeout);
                response = await httpClient.SendAsync(request, cancellation.Token);
                responseString = await response.Content.ReadAsStringAsync(cancellation.Token);
            }
            catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException)
            {
                throw new NetworkException("Network error: " + ex.Message, resourceUrl, ex);
            }
        }

        if (!response.IsSuccessStatusCode)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    var unauthorizedException = new UnauthorizedException(resourceUrl, responseString, response);
                    UnauthorizedError?.Invoke(unauthorizedException);
                    throw unauthorizedException;
                case HttpStatusCode.TooManyRequests:
                    throw new TooManyRequestsException(resourceUrl, responseString, response);
                case HttpStatusCode.ServiceUnavailable:
                    throw new MaintenanceModeException(resourceUrl, responseString, response);
                default:
                    var requestException = new RequestException(resourceUrl, responseString, response);
                    ApiRequestError?.Invoke(requestException);
                    throw requestException;
            }
        }

        return JsonConvert.DeserializeObject<T>(responseString);
    }
}
