/*
 * Opens a link in the platform's preferred browser, as a task.
 */
namespace Flow.Maui.Utils;

public static class BrowserUtils
{
    public static Task OpenAsync(string url)
    {
        return Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
    }
}
