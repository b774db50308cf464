// Stand-in for the Plugin.LocalNotification package (not served here): what a notification holds.
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Plugin.LocalNotification;

public class NotificationRequest
{
    public int NotificationId { get; set; }
    public NotificationCategoryType CategoryType { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public NotificationRequestSchedule Schedule { get; set; } = new();
    public AndroidOptions Android { get; set; } = new();
    public iOSOptions iOS { get; set; } = new();
}

public class NotificationRequestSchedule
{
    /// <summary>When to show it; null: at once.</summary>
    public DateTime? NotifyTime { get; set; }
}

public enum NotificationCategoryType
{
    None,
    Message,
    Alarm
}

/// <summary>The actions shown with every notification of one category type.</summary>
public class NotificationCategory
{
    public NotificationCategory(NotificationCategoryType categoryType)
    {
        CategoryType = categoryType;
    }

    public NotificationCategoryType CategoryType { get; }
    public HashSet<NotificationAction> ActionList { get; set; } = new();
}

public class NotificationAction
{
    public NotificationAction(int actionId)
    {
        ActionId = actionId;
    }

    public int ActionId { get; }
    public string Title { get; set; } = "";
    public iOSAction iOS { get; set; } = new();
}
