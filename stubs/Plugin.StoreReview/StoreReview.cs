// Stand-in for the Plugin.StoreReview package (not served here): there is no app store on this
// machine, so a review request is recorded (and printed) where a phone would show the store's
// rating sheet.
namespace Plugin.StoreReview;

public interface IStoreReview
{
    Task RequestReview(bool testMode);
}

public static class CrossStoreReview
{
    public static IStoreReview Current { get; } = new StoreReviewRecorder();
}

public class StoreReviewRecorder : IStoreReview
{
    readonly List<DateTimeOffset> requests = new();

    /// <summary>When the app asked for a review, oldest first.</summary>
    public IReadOnlyList<DateTimeOffset> Requests
    {
        get { lock (requests) return requests.ToList(); }
    }

    public Task RequestReview(bool testMode)
    {
        lock (requests)
            requests.Add(DateTimeOffset.Now);
        Console.WriteLine($"[store] review requested{(testMode ? " (test mode)" : "")}");
        return Task.CompletedTask;
    }
}
