// Stand-in for the Microsoft.AppCenter package (not served here): nothing is sent anywhere; the
// services the app starts, its user id and the errors it reports are kept in memory and printed
// (standard error) on this machine.
namespace Microsoft.AppCenter;

public static class AppCenter
{
    static readonly List<Type> startedServices = new();

    /// <summary>The services started so far (e.g. Analytics, Crashes).</summary>
    public static IReadOnlyList<Type> StartedServices
    {
        get { lock (startedServices) return startedServices.ToList(); }
    }

    public static string? UserId { get; private set; }

    public static void Start(string appSecret, params Type[] services)
    {
        lock (startedServices)
            startedServices.AddRange(services.Except(startedServices));
        Console.Error.WriteLine($"[AppCenter] started {string.Join(", ", services.Select(s => s.Name))}");
    }

    public static void SetUserId(string? userId)
    {
        UserId = userId;
        Console.Error.WriteLine($"[AppCenter] user {userId ?? "(none)"}");
    }
}
