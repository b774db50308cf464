/*
 * Stimulation session status strings: waiting, waiting today, completed or missed.
 */
namespace Flow.Maui.Models;

public static class StimulationSessionStatuses
{
    public const string WAITING = "waiting";
    public const string WAITING_TODAY = "waiting-today";
    public const string COMPLETED = "completed";
    public const string MISSED = "missed";
}
