/*
 * Schedule item kinds whose strings differ from the constant names; for example, SESSION is
 * treatment-session.
 */
namespace Flow.Maui.Models;

public static class ScheduleItemType
{
    public const string SESSION = "treatment-session";
    public const string EXERCISE = "physical-exercise";
    public const string GENERIC = "generic";
}
