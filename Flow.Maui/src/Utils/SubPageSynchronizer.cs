namespace Flow.Maui.Utils;

/// <summary>
/// Marks a sub page transition as running from its creation until it is disposed.
/// WaitForTransition returns once no transition is running, so transitions run one after another.
/// </summary>
public sealed class SubPageSynchronizer : IDisposable
{
    static TaskCompletionSource? running;

    readonly TaskCompletionSource done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    public SubPageSynchronizer()
    {
        running = done;
    }

    public static async Task WaitForTransition()
    {
        while (running is { Task.IsCompleted: false } transition)
            await transition.Task;
    }

    public void Dispose()
    {
        done.TrySetResult();
    }
}
