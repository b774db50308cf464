// Stand-in for the Plugin.LocalNotification package (not served here): Android-only options.
namespace Plugin.LocalNotification.AndroidOption;

public class AndroidOptions
{
    public AndroidIcon? IconSmallName { get; set; }
    public string? ChannelId { get; set; }
    public AndroidPriority Priority { get; set; }
}

public class AndroidIcon
{
    public AndroidIcon(string resourceName)
    {
        ResourceName = resourceName;
    }

    public string ResourceName { get; }
}

public enum AndroidPriority
{
    Default,
    Max
}
