/*
 * Stimulation states are numbered 0 to 11 by position, with Unknown pinned at 255.
 */
namespace Flow.Maui.Headset;

public enum HeadsetStimulationStatus
{
    Idle,
    Fault,
    WaitForUser,
    UserDetected,
    RampUp,
    CurrentHold,
    RampDown,
    QuickRampDown,
    WaitForElectrodes,
    ElectrodesDetected,
    SelfDiagnostic,
    PanelSelfDiagnostic,
    Unknown = 255,
}
