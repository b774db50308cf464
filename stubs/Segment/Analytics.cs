// Stand-in for the Segment analytics package (not served here): nothing is sent anywhere; every
// track, identify and screen call is kept in memory and printed (standard error) on this machine.
using Segment.Model;

namespace Segment;

/// <summary>
/// Initialize ignores the write key and creates an in-memory client, so no call ever reaches
/// Segment's servers.
/// </summary>
public static class Analytics
{
    public static Client Client { get; private set; } = null!;

    public static void Initialize(string writeKey)
    {
        Client = new Client();
    }
}

public class Client
{
    public record Call(DateTimeOffset Time, string Kind, string? UserId, string? AnonymousId, string Name, IDictionary<string, object>? Properties);

    readonly List<Call> calls = new();

    /// <summary>Every call made so far, oldest first.</summary>
    public IReadOnlyList<Call> Calls
    {
        get { lock (calls) return calls.ToList(); }
    }

    public void Track(string? userId, string eventName, Options options) => Record("track", userId, eventName, null, options);

    public void Track(string? userId, string eventName, IDictionary<string, object> properties, Options options) => Record("track", userId, eventName, properties, options);

    public void Identify(string userId, IDictionary<string, object> traits, Options options) => Record("identify", userId, "", traits, options);

    public void Screen(string? userId, string name, IDictionary<string, object> properties, Options options) => Record("screen", userId, name, properties, options);

    /// <summary>
    /// Only flushes standard error, unlike Segment's client, whose flush sends the queued calls.
    /// </summary>
    public void Flush() => Console.Error.Flush();

    void Record(string kind, string? userId, string name, IDictionary<string, object>? properties, Options options)
    {
        var call = new Call(DateTimeOffset.Now, kind, userId, options.AnonymousId, name, properties == null ? null : new Dictionary<string, object>(properties));
        lock (calls)
            calls.Add(call);
        var props = properties == null ? "" : " {" + string.Join(", ", properties.Select(p => $"{p.Key}: {p.Value}")) + "}";
        var named = name == "" ? "" : " " + name;
        Console.Error.WriteLine($"[Segment] {kind}{named} user={userId ?? options.AnonymousId}{props}");
    }
}
