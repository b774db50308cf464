/*
 * Activity type identifiers as lower-case, hyphenated strings, with related kinds sharing a prefix
 * such as schedule- or madrs-. Because they are plain text, any change to a value changes what it
 * compares equal to.
 */
namespace Flow.Maui.Models;

public static class ActivityTypes
{
    public const string BASE = "base";
    public const string SCHEDULE_SESSION = "schedule-session";
    public const string SCHEDULE_ITEM = "schedule-item";
    public const string SCHEDULE_TASK = "schedule-task";
    public const string REMINDER = "reminder";
    public const string GAME_NBACK = "game-nback";
    public const string START_STIMULATION = "start-stimulation";
    public const string TINGLE = "tingle";
    public const string TIMED = "timed";
    public const string MADRS = "madrs";
    public const string MADRS_FEEDBACK = "madrs-feedback";
    public const string ACTIVITY_CHART = "activity-chart";
}
