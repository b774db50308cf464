namespace Flow.Maui.Utils;

public static class AppUdi
{
    /// <summary>The production identifier of the app: its version and build.</summary>
    public static string GetFullUdi()
    {
        return $"{AppInfo.VersionString} ({AppInfo.BuildString})";
    }
}
