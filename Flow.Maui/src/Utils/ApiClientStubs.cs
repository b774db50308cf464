/*
 * Answers stub lookups by resource URL: HasStub reports false, GetResponse returns an empty string
 * and GetStatusCode returns OK, whatever URL is passed.
 */
using System.Net;
using System.Text.Json;
using Flow.Maui.Models;

namespace Flow.Maui.Utils;

public static class ApiClientStubs
{
    private static readonly Dictionary<string, string> responses =
        new Dictionary<string, string>();

    private static readonly Dictionary<string, HttpStatusCode> statusCodes =
        new Dictionary<string, HttpStatusCode>();

    public static bool HasStub(string resourceUrl)
    {
        return false;
    }

    public static string GetResponse(string resourceUrl)
    {
        return "";
    }

    public static HttpStatusCode GetStatusCode(string resourceUrl)
    {
        return HttpStatusCode.OK;
    }
}
