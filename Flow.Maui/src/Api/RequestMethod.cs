/*
 * HTTP verbs kept as string constants so every request uses the same spelling.
 */
namespace Flow.Maui.Api;

public static class RequestMethod
{
    public const string GET = "GET";
    public const string POST = "POST";
    public const string PUT = "PUT";
}
