/*
 * Headset identifiers as fixed numbers: characteristics to read or write, the reason a link
 * dropped, and the error codes the device reports.
 */
namespace Flow.Maui.Headset;

/// <summary>
/// Values run from 2 to 14 with no gaps. Changing any value changes which characteristic that
/// number selects.
/// </summary>
public enum HeadsetCharacteristic : int
{
    Resistance = 2,
    TargetCurrent = 3,
    MeasuredCurrent = 4,
    StimulationStatus = 5,
    BatteryLevel = 6,
    Ticket = 7,
    ErrorCode = 8,
    Sound = 9,
    Settings = 10,
    ManufacturerName = 11,
    SerialNumber = 12,
    HardwareRevision = 13,
    FirmwareRevision = 14,
}

public enum HeadsetDisconnectReason
{
    App,
    ConnectionLost,
}

public enum HeadsetErrorCode
{
    NoError = 0,
    CrOverResistance = 1,
    CrUnderVoltage = 2,
    Timeout = 3,
    HardwareFault = 4,
    SelfTestFault = 5,
    BatteryLow = 6,
    ChargerConnected = 7,
    BleDisconnected = 8,
    InvalidTicket = 9,
    TicketTimeUsed = 10,
    NotEnoughTicketTime = 11,
    ElectrodeDetectionPadAOpen = 12,
    ElectrodeDetectionPadBOpen = 13,
    ElectrodeDetectionPadUserClosed = 14,
    StimulationTimeExceeded = 15,
    /// <summary>
    /// Self-test detail codes jump to 112–119, apart from the basic codes 0–15.
    /// </summary>
    SelfTestFaultChargePump = 112,
    SelfTestFaultCrDriver = 113,
    SelfTestFaultSinkOverCurrentProtection = 114,
    SelfTestFaultBoostDriver = 115,
    SelfTestFaultVrefDisableOnEstop = 116,
    SelfTestFaultNpnCrBjt = 117,
    SelfTestFaultCr2v5NotShorted = 118,
    SelfTestFaultCr22v5NotShorted = 119,
    /// <summary>
    /// Values 253 to 255 still fit in one byte, like every other code here.
    /// </summary>
    ReadWriteFailure = 253,
    Disconnected = 254,
    UnknownError = 255,
}
