// Stand-in for the Plugin.LocalNotification package (not served here): keeps the notifications it
// is asked to show or schedule until they are cancelled, registers categories, and at each one's
// time prints what a phone would show (title, text, the category's actions) and raises
// NotificationReceived. TapAction plays a user tapping one of those actions.
using Plugin.LocalNotification.EventArgs;

namespace Plugin.LocalNotification;

public delegate void NotificationActionTappedEventHandler(NotificationActionEventArgs e);

public delegate void NotificationReceivedEventHandler(NotificationEventArgs e);

public interface INotificationService
{
    event NotificationActionTappedEventHandler? NotificationActionTapped;
    event NotificationReceivedEventHandler? NotificationReceived;

    Task<bool> Show(NotificationRequest request);
    bool Cancel(params int[] notificationIdList);
    void RegisterCategoryList(HashSet<NotificationCategory> categoryList);
}

public static class LocalNotificationCenter
{
    public static INotificationService Current { get; } = new NotificationService();
}

public class NotificationService : INotificationService
{
    readonly object gate = new();
    readonly Dictionary<int, NotificationRequest> requests = new();
    readonly Dictionary<int, CancellationTokenSource> timers = new();
    readonly Dictionary<NotificationCategoryType, NotificationCategory> categories = new();

    public event NotificationActionTappedEventHandler? NotificationActionTapped;
    public event NotificationReceivedEventHandler? NotificationReceived;

    /// <summary>The notifications shown or scheduled and not cancelled, by id.</summary>
    public IReadOnlyDictionary<int, NotificationRequest> Requests
    {
        get { lock (gate) return new Dictionary<int, NotificationRequest>(requests); }
    }

    public Task<bool> Show(NotificationRequest request)
    {
        var id = request.NotificationId;
        var delay = (request.Schedule.NotifyTime ?? DateTime.Now) - DateTime.Now;
        var timer = new CancellationTokenSource();
        lock (gate)
        {
            // A request replaces the one with the same id.
            if (timers.Remove(id, out var old))
                old.Cancel();
            requests[id] = request;
            timers[id] = timer;
        }
        if (delay > TimeSpan.Zero)
            Console.WriteLine($"[notification] scheduled for {request.Schedule.NotifyTime:yyyy-MM-dd HH:mm:ss}: {request.Title}");
        _ = DeliverAsync(request, delay, timer.Token);
        return Task.FromResult(true);
    }

    async Task DeliverAsync(NotificationRequest request, TimeSpan delay, CancellationToken cancelled)
    {
        try
        {
            if (delay > TimeSpan.Zero)
                await Task.Delay(delay, cancelled);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        string actions;
        lock (gate)
        {
            if (cancelled.IsCancellationRequested)
                return;
            actions = categories.TryGetValue(request.CategoryType, out var category)
                ? string.Concat(category.ActionList.Select(a => $" [{a.ActionId}: {a.Title}]"))
                : "";
        }
        Console.WriteLine($"[notification #{request.NotificationId}] {request.Title}: {request.Description}{actions}");
        NotificationReceived?.Invoke(new NotificationEventArgs { Request = request });
    }

    public bool Cancel(params int[] notificationIdList)
    {
        lock (gate)
        {
            foreach (var id in notificationIdList)
            {
                if (timers.Remove(id, out var timer))
                    timer.Cancel();
                if (requests.Remove(id))
                    Console.WriteLine($"[notification #{id}] removed");
            }
        }
        return true;
    }

    public void RegisterCategoryList(HashSet<NotificationCategory> categoryList)
    {
        lock (gate)
        {
            foreach (var category in categoryList)
                categories[category.CategoryType] = category;
        }
    }

    /// <summary>A user taps action <paramref name="actionId"/> of the shown notification
    /// <paramref name="notificationId"/>; false when no such notification or action is shown.</summary>
    public bool TapAction(int notificationId, int actionId)
    {
        NotificationRequest? request;
        lock (gate)
        {
            if (!requests.TryGetValue(notificationId, out request)
                || !categories.TryGetValue(request.CategoryType, out var category)
                || !category.ActionList.Any(a => a.ActionId == actionId))
                return false;
        }
        NotificationActionTapped?.Invoke(new NotificationActionEventArgs { ActionId = actionId, Request = request });
        return true;
    }
}
