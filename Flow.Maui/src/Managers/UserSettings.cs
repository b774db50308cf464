/*
 * Per-user preferences and prompt flags with their defaults. It also carries
 * CurrentStimulationEventBackup, which StimulationEventsManager clears and saves once the event is
 * in its cache, or moves into that cache through HandleUnsavedStimulation.
 */
using Flow.Maui.Models;

namespace Flow.Maui.Managers;

public class UserSettings
{
    public float TextTimeoutMultiplier { get; set; } = 1.0f;
    public bool StimulationReminderDefault { get; set; } = true;
    public bool HasSeenPrepareHeadsetInstructions { get; set; }
    public int LastNumCompletedSessionsWhenRequestingReview { get; set; } = 0;
    public DateTimeOffset LastStimulationDateTime { get; set; }
    public double StimulatedSecondsToday { get; set; }
    /// <summary>
    /// Starts at DateTimeOffset.MinValue, earlier than any real timestamp.
    /// </summary>
    public DateTimeOffset LastTimeAskedToRate { get; set; } = DateTimeOffset.MinValue;
    public bool HasHeadset { get; set; } = false;
    public bool HasAskedAboutCalendar { get; set; } = false;
    public bool AddScheduledItemsToCalendar { get; set; } = false;
    public bool HasAskedAboutStimulationNotifications { get; set; } = false;
    public bool HasAskedAboutReminderNotifications { get; set; } = false;
    public bool HasAskedAboutClinicNotifications { get; set; } = false;
    public EventModel? CurrentStimulationEventBackup { get; set; }
}
