/*
 * Exercises ApiClient's request building and reply handling with a local HttpListener on a free
 * loopback port. Each test goes through Call. Call starts a task that accepts exactly one request,
 * stores its method, path, Authorization header and body in received, and answers with the given
 * status and text. The client sends through a subclass that exposes the protected PerformRequest.
 * Call awaits the serving task after the request, so received is set before the assertions read
 * it, and each Call needs the client to send exactly one request.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Flow.Maui.Api;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Flow.Maui.Tests;

/// <summary>
/// ApiClient against a local HttpListener that records one request and answers with a given status and body.
/// </summary>
public class ApiClientTests : IDisposable
{
    private class TestApiClient : ApiClient
    {
        public TestApiClient(string apiUrl) : base(apiUrl)
        {
            // With ApiVersion "v2", requests go to /api/v2/..., as the URL assertions show.
            ApiVersion = "v2";
        }

        public Task<T> Request<T>(string resourceUrl, string method, object? data = null) => PerformRequest<T>(resourceUrl, method, data);
    }

    private record Received(string Method, string PathAndQuery, string? Authorization, string Body);

    private readonly HttpListener listener = new();
    private readonly TestApiClient client;
    private Received? received;

    public ApiClientTests()
    {
        // Binding a TcpListener to port 0 lets the system pick an unused port, which is read and
        // then released for the HttpListener.
        var port = FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        client = new TestApiClient($"http://127.0.0.1:{port}/api/");
    }

    public void Dispose() => listener.Close();

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task<T> Call<T>(int status, string reply, string resourceUrl = "user/", string method = "GET", object? data = null)
    {
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            using var reader = new StreamReader(context.Request.InputStream);
            received = new Received(context.Request.HttpMethod, context.Request.Url!.PathAndQuery,
                context.Request.Headers["Authorization"], await reader.ReadToEndAsync());
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(reply));
            context.Response.Close();
        });
        try
        {
            return await client.Request<T>(resourceUrl, method, data);
        }
        finally
        {
            // Awaiting the server task after the request, even when the request throws, makes
            // received complete and surfaces any exception raised while serving.
            await serve;
        }
    }

    [Fact]
    public async Task Get_SendsDataAsQueryOnVersionedUrl()
    {
        await Call<object>(200, "{}", "overview/", "GET", new Dictionary<string, string> { { "lang", "en" }, { "timezone", "Europe/Berlin" } });

        // Dictionary data on a GET becomes a URL-encoded query string, so the "/" in the timezone
        // becomes %2F, and no body is sent.
        Assert.Equal(new Received("GET", "/api/v2/overview/?lang=en&timezone=Europe%2FBerlin", null, ""), received);
    }

    [Fact]
    public async Task PostAndPut_SendDataAsJsonBody()
    {
        await Call<object>(200, "{}", "overview/dismiss/", "POST", new { item_type = "madrs-questionnaire", key = (string?)null });
        Assert.Equal("POST", received!.Method);
        // The bodies are compared as JSON trees, so key order and whitespace don't matter, but the
        // null key must still be sent.
        Assert.Equal(JObject.Parse("{\"item_type\":\"madrs-questionnaire\",\"key\":null}"), JObject.Parse(received.Body), JToken.EqualityComparer);

        await Call<object>(200, "{}", "events/", "PUT", new[] { new { type = "tingle" } });
        Assert.Equal("PUT", received!.Method);
        // An array body is compared as exact text.
        Assert.Equal("[{\"type\":\"tingle\"}]", received.Body);
    }

    [Fact]
    public async Task Success_DeserializesReplyIntoTypeOrDynamic()
    {
        // A status of 201 counts as success, like 200.
        var typed = await Call<Dictionary<string, int>>(201, "{\"total_score\":12}");
        dynamic untyped = await Call<dynamic>(200, "{\"total_score\":12}");

        Assert.Equal(12, typed["total_score"]);
        Assert.Equal(12, (int)untyped.total_score);
    }

    [Fact]
    public async Task AuthToken_IsSentAsTokenHeaderOnlyWhenSet()
    {
        await Call<object>(200, "{}");
        Assert.Null(received!.Authorization);

        client.AuthToken = "abc123";
        await Call<object>(200, "{}");
        Assert.Equal("Token abc123", received!.Authorization);
    }

    /// <summary>
    /// 401, 429 and 503 each map to their own exception type; 409 stands for any other failing
    /// status and gets the general RequestException.
    /// </summary>
    [Theory]
    [InlineData(401, typeof(UnauthorizedException))]
    [InlineData(429, typeof(TooManyRequestsException))]
    [InlineData(503, typeof(MaintenanceModeException))]
    [InlineData(409, typeof(RequestException))]
    public async Task FailedStatus_ThrowsItsExceptionKind(int status, Type expected)
    {
        await Assert.ThrowsAsync(expected, () => Call<object>(status, "{}"));
    }

    [Fact]
    public async Task Unauthorized_RaisesUnauthorizedErrorOnly()
    {
        UnauthorizedException? raised = null;
        client.UnauthorizedError += ex => raised = ex;
        // Any ApiRequestError on a 401 fails the test, so only UnauthorizedError may fire, and it
        // must carry the same object that is thrown.
        client.ApiRequestError += ex => Assert.Fail("ApiRequestError raised for 401");

        var thrown = await Assert.ThrowsAsync<UnauthorizedException>(() => Call<object>(401, "{}"));

        Assert.Same(thrown, raised);
    }

    [Fact]
    public async Task OtherFailure_KeepsReplyAndRaisesApiRequestError()
    {
        RequestException? raised = null;
        client.ApiRequestError += ex => raised = ex;

        // The thrown exception keeps the resource path, the raw reply text and the response with
        // its status.
        var thrown = await Assert.ThrowsAsync<RequestException>(() => Call<object>(409, "{\"error_code\":\"x\"}", "register/", "POST"));

        Assert.Same(thrown, raised);
        Assert.Equal("register/", thrown.ResourceUrl);
        Assert.Equal("{\"error_code\":\"x\"}", thrown.ResponseString);
        Assert.Equal(HttpStatusCode.Conflict, thrown.Response.StatusCode);
    }

    [Fact]
    public async Task NoConnection_ThrowsNetworkException()
    {
        // A free port with no listener refuses the connection, which must surface as exactly a
        // NetworkException.
        var offline = new TestApiClient($"http://127.0.0.1:{FreePort()}/api/");

        var thrown = await Assert.ThrowsAsync<NetworkException>(() => offline.Request<object>("user/", "GET"));

        Assert.Equal("user/", thrown.ResourceUrl);
    }
}
