// Stand-in for the Plugin.LocalNotification package (not served here): the arguments of its events.
namespace Plugin.LocalNotification.EventArgs;

public class NotificationEventArgs : System.EventArgs
{
    public NotificationRequest Request { get; set; } = null!;
}

public class NotificationActionEventArgs : NotificationEventArgs
{
    public int ActionId { get; set; }
}
