/*
 * Lower-case platform names for iOS and Android.
 */
namespace Flow.Maui.Models;

public static class AppPlatform
{
    public const string IOS = "ios";
    public const string ANDROID = "android";
}
