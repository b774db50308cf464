/*
 * Session status strings for finished, stopped and running.
 */
namespace Flow.Maui.Models;

public static class UserSessionStatuses
{
    public const string FINISHED = "finished";
    public const string STOPPED = "stopped";
    public const string RUNNING = "running";
}
