using System;

namespace Flow.Maui.Api;

/// <summary>
/// Base of every failure of a backend request; ResourceUrl is the relative path that was asked for.
/// </summary>
public class ApiClientException : Exception
{
    public string ResourceUrl { get; }

    public ApiClientException(string message, string resourceUrl, Exception? inner = null) : base(message, inner)
    {
        ResourceUrl = resourceUrl;
    }
}
