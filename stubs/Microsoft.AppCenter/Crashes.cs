// Stand-in for Microsoft.AppCenter.Crashes (package not served here): reported errors are kept in
// memory with their properties and the current user, and printed (standard error).
namespace Microsoft.AppCenter.Crashes;

public static class Crashes
{
    public record Report(DateTimeOffset Time, string? UserId, Exception Exception, IDictionary<string, string>? Properties);

    static readonly List<Report> reports = new();

    public static IReadOnlyList<Report> Reports
    {
        get { lock (reports) return reports.ToList(); }
    }

    public static void TrackError(Exception exception, IDictionary<string, string>? properties = null, params ErrorAttachmentLog[] attachments)
    {
        lock (reports)
            reports.Add(new Report(DateTimeOffset.Now, AppCenter.UserId, exception, properties));
        var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
        Console.Error.WriteLine($"[AppCenter] error {exception.GetType().Name}: {exception.Message}{props}");
    }
}

/// <summary>A file attached to an error report; the app attaches none.</summary>
public class ErrorAttachmentLog
{
}
