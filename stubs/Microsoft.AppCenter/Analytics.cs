// Stand-in for Microsoft.AppCenter.Analytics (package not served here): the app only names the
// service when it starts AppCenter; it sends no events through it.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
}
