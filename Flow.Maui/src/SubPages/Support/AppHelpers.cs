namespace Flow.Maui.SubPages.Support;

public static class AppHelpers
{
    /// <summary>How the app opens outside pages (as BrowserUtils does); source names the caller.</summary>
    public static BrowserLaunchOptions GetBrowserLaunchOptions(string source) => new() { LaunchMode = BrowserLaunchMode.SystemPreferred };

    public static string JoinBy(this IEnumerable<string> items, string separator) => string.Join(separator, items);
}
