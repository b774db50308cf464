// Stand-in for the CommunityToolkit.Maui package (not served here): the phone's status bar. There
// is no status bar on this machine; the colour and style the app sets are kept.
namespace CommunityToolkit.Maui.Core
{
    public enum StatusBarStyle
    {
        Default,
        LightContent,
        DarkContent
    }
}

namespace CommunityToolkit.Maui.Core.Platform
{
    public static class StatusBar
    {
        public static Color? Color { get; private set; }

        public static StatusBarStyle Style { get; private set; }

        public static void SetColor(Color? color) => Color = color;

        public static void SetStyle(StatusBarStyle style) => Style = style;
    }
}
