/*
 * Settings have no explicit values, so each takes its position, from
 * UserDetectedThresholdResistance at 0 to DisconnectFromPhone at 19. Inserting or reordering
 * members shifts every later number.
 */
namespace Flow.Maui.Headset;

public enum HeadsetSetting : int
{
    UserDetectedThresholdResistance,
    CurrentRampUpRate,
    CurrentRampDownRate,
    CurrentQuickRampDown,
    TargetCurrent,
    MinTicketTime,
    Timeout,
    BatteryLowerProtectionLimit,
    AllowStimulationDuringChargerConnected,
    ButtonHasBeenPressed,
    ForceLedOn,
    AssertFileNameFirst4Char,
    AssertLineNumber,
    AssertErrorCode,
    SkipElectrodeDetection,
    OverResistanceThresholdVoltageOnPadA,
    FaultThresholdVoltageOnPadA,
    DisableTickets,
    MaxStimulationTime,
    DisconnectFromPhone,
}
