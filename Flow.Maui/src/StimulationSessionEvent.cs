/*
 * Session lifecycle states, from not started through to finished or aborted, plus the sources a
 * pause can come from.
 */
using Flow.Maui.Headset;

namespace Flow.Maui;

#region -- StimulationSessionState and enums used with events --
public enum StimulationSessionState
{
    NotStarted,
    RampingUp,
    CurrentHold,
    RampingDown,
    Paused,
    Finished,
    Aborted,
}

public enum StimulationSessionPausedSource
{
    ForegroundService,
    LocalIOsNotification,
    StimulationButton,
    HeadsetButton,
    Timer,
    Fault,
    Unknown,
}
#endregion
