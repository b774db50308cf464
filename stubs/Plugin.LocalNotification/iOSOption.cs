// Stand-in for the Plugin.LocalNotification package (not served here): iOS-only options.
namespace Plugin.LocalNotification.iOSOption;

public class iOSOptions
{
    public iOSPriority Priority { get; set; }
}

public enum iOSPriority
{
    Active,
    TimeSensitive
}

public class iOSAction
{
    public iOSActionType Action { get; set; }
}

public enum iOSActionType
{
    None
}
