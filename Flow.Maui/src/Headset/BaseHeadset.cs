/*
 * Drives a Bluetooth LE stimulation headset through an abstract base class; platform subclasses
 * supply scanning, connecting and the raw characteristic read, write and notify calls. OnConnected
 * reads the status, enables notifications, idles the device, writes default settings and reads
 * device info, and only then marks the headset connected. Incoming notifications enter through
 * OnUpdatedCharacteristicValue, which updates cached values and feeds SetStimulationStatus, the
 * state machine that runs the stopwatches, tingle handling and disconnect-on-removal and raises
 * events. Setting reads are request and reply: a one-byte request is written, and the five-byte
 * answer arrives as a Settings notification that completes a per-setting TaskCompletionSource.
 * Every event is raised on the MAUI main thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Flow.Maui.Headset
{
    /// <summary>
    /// Subclasses fill in the transport; OnConnected and OnDisconnect are the protected hooks that
    /// finish connection setup and teardown.
    /// </summary>
    public abstract class BaseHeadset
    {
        public delegate void DeviceDiscoveredEventHandler(BasePeripheral peripheral);
        public event DeviceDiscoveredEventHandler DeviceDiscovered;
        public delegate void ConnectableDeviceDiscoveredEventHandler(BasePeripheral peripheral);
        /// <summary>
        /// Raised through NotifyConnectableDeviceDiscovered, which also appends the peripheral to
        /// DiscoveredConnectableDevices before queuing the event.
        /// </summary>
        public event ConnectableDeviceDiscoveredEventHandler ConnectableDeviceDiscovered;
        public delegate void StimulationStartedEventHandler();
        public event StimulationStartedEventHandler StimulationStarted;
        /// <summary>
        /// Reuses the parameterless StimulationStarted delegate type. SetStimulationStatus raises
        /// it once when the status enters RampDown or QuickRampDown from any other status.
        /// </summary>
        public event StimulationStartedEventHandler StimulationRampDown;
        public delegate void StimulationStoppedEventHandler();
        public event StimulationStoppedEventHandler StimulationStopped;
        public delegate void StimulationStatusChangedEventHandler(HeadsetStimulationStatus status);
        public event StimulationStatusChangedEventHandler StimulationStatusChanged;
        public delegate void BatteryLevelChangedEventHandler(byte batteryLevel);
        public event BatteryLevelChangedEventHandler BatteryLevelChanged;
        public delegate void ResistanceChangedEventHandler(int resistance);
        public event ResistanceChangedEventHandler ResistanceChanged;
        /// <summary>
        /// reportedCurrent is what a special stimulation mode chose to show, and actualCurrent is
        /// the raw headset value; the two are equal when no special mode is active.
        /// </summary>
        public delegate void CurrentChangedEventHandler(short reportedCurrent, short actualCurrent);
        public event CurrentChangedEventHandler CurrentChanged;
        public delegate void DisconnectedEventHandler();
        public event DisconnectedEventHandler Disconnected;
        public delegate void ErrorEventHandler(HeadsetErrorCode error, string message);
        public event ErrorEventHandler OnError;
        /// <summary>
        /// Changes only through SetStimulationStatus, which ignores a status equal to the current
        /// one.
        /// </summary>
        public HeadsetStimulationStatus StimulationStatus { get; private set; }
        public byte BatteryLevel { get; private set; }
        public int Resistance { get; private set; }
        /// <summary>
        /// Holds the reported current, not the raw one. GetMeasuredCurrentRatio divides it by the
        /// amp target times 1,000,000, so it is handled as microamps.
        /// </summary>
        public short MeasuredCurrent { get; protected set; }
        public string DeviceModelName => Model.ModelName;
        /// <summary>
        /// While true, HandleReadWriteException ignores failures instead of disconnecting and
        /// raising an error. OnDisconnect clears it.
        /// </summary>
        public bool IsDisconnecting { get; set; } = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HeadsetDisconnectReason? disconnectReason = null;
        /// <summary>
        /// Set by subclasses, cleared on a successful OnConnected and passed to the disconnect
        /// tracking event.
        /// </summary>
        public HeadsetDisconnectReason? DisconnectReason
        {
            get => disconnectReason;
            protected set => disconnectReason = value;
        }
        /// <summary>
        /// Filled from ReadErrorCode whenever the status becomes Fault. StartWaitingForElectrodes
        /// and StartWaitingForUser check it for ChargerConnected.
        /// </summary>
        public HeadsetErrorCode LastError { get; private set; } = HeadsetErrorCode.NoError;
        /// <summary>
        /// Re-entrancy guards: a second call made while the first is still running returns at once.
        /// </summary>
        public bool IsStartingWaitingForElectrodes { get; private set; } = false;
        public bool IsStartingWaitingForUser { get; private set; } = false;
        /// <summary>
        /// Set by RampUp. It selects the tingle stopwatch and tingle ramp time, and it makes
        /// CurrentHold start an immediate ramp down. It is cleared when stimulation stops or when
        /// RampUp is refused.
        /// </summary>
        public bool IsTingling { get; private set; } = false;

        private bool isConnecting = false;

        public bool IsConnecting
        {
            get => isConnecting;
            protected set
            {
                isConnecting = value;
            }
        }

        private bool isConnectedAndInited = false;

        /// <summary>
        /// True only when the setup in OnConnected finished and the subclass still reports a live
        /// link, so a dropped link reads as disconnected before OnDisconnect runs.
        /// </summary>
        public bool IsConnected { 
            get {
                return isConnectedAndInited && IsPeripheralConnected();
            } 
            // Setting true also clears IsConnecting, so a finished connect never reports both
            // states at once.
            private set {
                isConnectedAndInited = value;
                if (value)
                {
                    IsConnecting = false;
                }
            } 
        }

        /// <summary>
        /// Filled by NotifyConnectableDeviceDiscovered on the calling thread, ahead of the queued
        /// event.
        /// </summary>
        public List<BasePeripheral> DiscoveredConnectableDevices { get; private set; }
        /// <summary>
        /// StimulationStopwatch times normal sessions and TingleStopwatch times tingle sessions.
        /// Which one restarts on RampUp depends on IsTingling; both stop on ramp down and on stop.
        /// </summary>
        private Stopwatch StimulationStopwatch { get; } = new Stopwatch();
        private Stopwatch TingleStopwatch { get; } = new Stopwatch();


        /// <summary>
        /// When set, SetStimulationStatus drops the BLE link as soon as the status leaves
        /// UserDetected. It is cleared on connect, on disconnect and after it fires.
        /// </summary>
        private bool disconnectWhenTakenOff;
        /// <summary>
        /// Completed by SetStimulationStatus on every status change. WaitForStatusChange awaits it
        /// and then sets it to null.
        /// </summary>
        protected TaskCompletionSource<HeadsetStimulationStatus> waitForStatusChangeCompletion;
        /// <summary>
        /// Public and writable. C reads its characteristic UUID map, so changing the model changes
        /// which UUIDs every read, write and notification match uses.
        /// </summary>
        public HeadsetModel Model = HeadsetModel.Fl100;
        /// <summary>
        /// Non-null only in Sham mode. When present, it replaces the current and rate setting
        /// writes and receives hooks for ramp up, ramp down, current hold, measured current and
        /// stop.
        /// </summary>
        private ISpecialStimulationMode specialStimulationMode;

        /// <summary>
        /// Calls GetDfuDevice on every access rather than caching the answer.
        /// </summary>
        public bool IsInDfuMode => GetDfuDevice() != null;

        private HeadsetStimulationModes stimulationMode = HeadsetStimulationModes.Active;
        public HeadsetStimulationModes StimulationMode => stimulationMode;

        /// <summary>
        /// Stores the mode, rebuilds the special mode object and rewrites the default settings to
        /// the headset only when the mode actually changed.
        /// </summary>
        public async Task SetStimulationMode(HeadsetStimulationModes value)
        {
            var valueChanged = stimulationMode != value;
            stimulationMode = value;
            // Only Sham gets a special mode object; Active, LowActive and Zero use the plain path,
            // which differs only through GetTargetCurrent.
            specialStimulationMode = value switch
            {
                HeadsetStimulationModes.Sham => new ShamStimulationMode(this),
                _ => null,
            };
            // A new ShamStimulationMode is created even when the value did not change, but the
            // settings are written again only on a real change.
            if (valueChanged)
            {
                await WriteDefaultSettings();
            }
        }


        public string StimulationModeString
        {
            get
            {
                return StimulationMode switch
                {
                    HeadsetStimulationModes.Active => "active",
                    HeadsetStimulationModes.LowActive => "low-active",
                    HeadsetStimulationModes.Sham => "sham",
                    HeadsetStimulationModes.Zero => "zero",
                    _ => $"unexpected stimulation mode: {StimulationMode}",
                };
            }
        }

        public string DeviceSerialNumber { get; private set; } = "";
        public string DeviceFirmwareRevision { get; private set; } = "";

        /// <summary>
        /// Applies a status change in fixed steps: it stores the status, wakes a waiter, runs the
        /// one transition branch that matches, runs the status-specific work and finally raises
        /// StimulationStatusChanged. Example session: RampUp restarts a stopwatch and raises
        /// Started, CurrentHold does nothing extra, RampDown stops the stopwatches and raises
        /// RampDown, and WaitForUser after RampDown raises Stopped.
        /// </summary>
        public async Task SetStimulationStatus(HeadsetStimulationStatus newStatus)
        {
            if (StimulationStatus != newStatus)
            {
                HeadsetStimulationStatus prevStatus = StimulationStatus;
                StimulationStatus = newStatus;
                // Done before the awaited reads below, so StartWaiting* callers blocked in
                // WaitForStatusChange are released even if a later step takes time.
                waitForStatusChangeCompletion?.TrySetResult(newStatus);
                if (newStatus == HeadsetStimulationStatus.RampUp)
                {
                    if (IsTingling)
                    {
                        TingleStopwatch.Restart();
                    }
                    else
                    {
                        StimulationStopwatch.Restart();
                    }
                    NotifyStimulationStarted();
                }
                else if (disconnectWhenTakenOff && newStatus != HeadsetStimulationStatus.UserDetected && prevStatus == HeadsetStimulationStatus.UserDetected)
                {
                    DisconnectBle();
                    disconnectWhenTakenOff = false;
                }
                else if ((newStatus == HeadsetStimulationStatus.WaitForElectrodes ||
                         newStatus == HeadsetStimulationStatus.WaitForUser ||
                         newStatus == HeadsetStimulationStatus.Fault ||
                         newStatus == HeadsetStimulationStatus.Unknown) &&
                    (prevStatus == HeadsetStimulationStatus.RampDown || prevStatus == HeadsetStimulationStatus.QuickRampDown))
                {
                    specialStimulationMode?.OnStimulationStopped();
                    IsTingling = false;
                    StimulationStopwatch.Stop();
                    TingleStopwatch.Stop();
                    NotifyStimulationStopped();
                }

                switch (newStatus)
                {
                    case HeadsetStimulationStatus.Fault:
                        // The fault cause is read from the headset. On BatteryLow the battery
                        // level is refreshed too, so battery checks see the low value before the
                        // error event is handled.
                        LastError = await ReadErrorCode();
                        if (LastError == HeadsetErrorCode.BatteryLow)
                        {
                            BatteryLevel = await ReadBatteryLevel();
                        }
                        NotifyError(LastError);
                        break;
                    case HeadsetStimulationStatus.RampDown:
                    case HeadsetStimulationStatus.QuickRampDown:
                        // RampDown and QuickRampDown follow each other without a second RampDown
                        // event or a second stopwatch stop.
                        if (prevStatus != HeadsetStimulationStatus.RampDown && prevStatus != HeadsetStimulationStatus.QuickRampDown)
                        {
                            StimulationStopwatch.Stop();
                            TingleStopwatch.Stop();
                            NotifyStimulationRampDown();
                        }
                        break;
                    case HeadsetStimulationStatus.CurrentHold:
                        // A tingle only ramps up to the hold point and then ramps down straight
                        // away.
                        if (IsTingling)
                        {
                            await RampDown();
                        }
                        if (specialStimulationMode != null)
                        {
                            await specialStimulationMode.OnCurrentHold();
                        }
                        break;
                }
                NotifyStimulationStatusChanged(newStatus);
            }
        }

        /// <summary>
        /// Does nothing unless a special stimulation mode is active.
        /// </summary>
        public async Task StartEndSequence()
        {
            if (specialStimulationMode != null) {
                await specialStimulationMode.StartEndSequence();
            }
        }

        /// <summary>
        /// Formats the short service id into the 128-bit string: "180A" becomes
        /// "0000180A-0000-1000-8000-00805F9B34FB".
        /// </summary>
        public static string DEVICE_INFO_SERVICE_UUID_FULL = string.Format(FULL_UUID_ID_FORMAT, DEVICE_INFO_SERVICE_UUID);

        /// <summary>
        /// Expected payload sizes in bytes. Settings is 5 because WriteSetting sends one index byte
        /// followed by a 4-byte float.
        /// </summary>
        public static Dictionary<HeadsetCharacteristic, int> CHARATERISTIC_SIZES = new Dictionary<HeadsetCharacteristic, int>
        {
            { HeadsetCharacteristic.Resistance, sizeof(System.Int32) },
            { HeadsetCharacteristic.TargetCurrent, sizeof(System.Int16) },
            { HeadsetCharacteristic.MeasuredCurrent, sizeof(System.Int16) },
            { HeadsetCharacteristic.StimulationStatus, sizeof(System.Byte) },
            { HeadsetCharacteristic.BatteryLevel, sizeof(System.Byte) },
            { HeadsetCharacteristic.Ticket, 16 },
            { HeadsetCharacteristic.ErrorCode, sizeof(System.Byte) },
            { HeadsetCharacteristic.Sound, 4 },
            { HeadsetCharacteristic.Settings, 5 },
        };

        public static Dictionary<HeadsetCharacteristic, string> DEVICE_INFO_UUIDS = new Dictionary<HeadsetCharacteristic, string>() {
            {HeadsetCharacteristic.ManufacturerName,        "2A29"},
            {HeadsetCharacteristic.SerialNumber,            "2A25"},
            {HeadsetCharacteristic.HardwareRevision,        "2A27"},
            {HeadsetCharacteristic.FirmwareRevision,        "2A26"}
        };

        /// <summary>
        /// Static initializers run in text order, so this map needs DEVICE_INFO_UUIDS above it; if
        /// the order were swapped, the lookups would hit a null dictionary during type
        /// initialization.
        /// </summary>
        public static Dictionary<HeadsetCharacteristic, string> DEVICE_INFO_UUIDS_FULL = new Dictionary<HeadsetCharacteristic, string>() {
            {HeadsetCharacteristic.ManufacturerName,        ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.ManufacturerName])},
            {HeadsetCharacteristic.SerialNumber,            ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.SerialNumber])},
            {HeadsetCharacteristic.HardwareRevision,        ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.HardwareRevision])},
            {HeadsetCharacteristic.FirmwareRevision,        ToFullGuid(DEVICE_INFO_UUIDS[HeadsetCharacteristic.FirmwareRevision])}
        };

        /// <summary>
        /// Milliseconds. READ_TIMEOUT bounds how long ReadSetting waits for a setting reply.
        /// </summary>
        public const int CONNECTION_TIMEOUT = 20000;
        public const int WRITE_TIMEOUT = 5000;
        public const int READ_TIMEOUT = 7000;

        public const int RSSI_LIMIT = -90;
        /// <summary>
        /// Amps. MAX_CURRENT is the target for every mode except LowActive, and MAX_CURRENT_LIMIT
        /// caps IncreaseTargetCurrent.
        /// </summary>
        public const float MAX_CURRENT = 0.002f;
        public const float MAX_CURRENT_LIMIT = 0.002f;
        /// <summary>
        /// Written to the headset as the MaxStimulationTime setting and checked again after
        /// connect.
        /// </summary>
        public const float MAX_STIMULATION_TIME = 1805;
        /// <summary>
        /// Ramp times in seconds divide the target current to give rates: 0.002 / 120 ≈ 0.0000167
        /// A/s up, 0.002 / 15 ≈ 0.000133 A/s down and 0.002 / 6 ≈ 0.000333 A/s for the quick ramp
        /// down.
        /// </summary>
        public const int RAMP_UP_TIME = 120; // 2 minutes normal ramp up
        public const int RAMP_UP_TIME_TINGLE = 120; // 2 minutes ramp up during tingle
        public const int RAMP_DOWN_TIME = 15; //15 seconds normal ramp down
        public const int QUICK_RAMP_DOWN_TIME = 6; // 6 seconds quick ramp down

        /// <summary>
        /// Target for LowActive mode, which gives a ramp-up rate of 0.00005 / 120 ≈ 4.2e-7 A/s.
        /// </summary>
        public const float MAX_CURRENT_LOW_ACTIVE = 0.000050f;

        public const int MIN_TICKET_TIME = 1;

        public const int MIN_BATTERY_RUN_LIMIT = 25;

        /// <summary>
        /// Compared against the byte BatteryLevel: start needs a value above 25, and the low
        /// warning applies below 50.
        /// </summary>
        public const int MIN_BATTERY_START_LIMIT = 25;

        public const int BATTERY_LOW_WARNING_LIMIT = 50;

        /// <summary>
        /// One pending reply source per setting. ReadSetting creates them, Settings notifications
        /// complete them and OnDisconnect cancels any that remain.
        /// </summary>
        protected Dictionary<HeadsetSetting, TaskCompletionSource<float>> waitForSettingReadCompletions = new Dictionary<HeadsetSetting, TaskCompletionSource<float>>();

        public const string FULL_UUID_ID_FORMAT = "0000{0}-0000-1000-8000-00805F9B34FB";
        public const string DEVICE_INFO_SERVICE_UUID = "180A";

        /// <summary>
        /// A 4-character id is expanded into the 128-bit format, so "2A25" becomes
        /// "00002A25-0000-1000-8000-00805F9B34FB"; any other length is only uppercased. A null id
        /// throws.
        /// </summary>
        public static string ToFullGuid(string stringId) {
            // New method to handle things like FCD1 and 2A37 as they seem to
            // work for some phones and not others!
            if (stringId.Length == 4)
            {
                return string.Format(FULL_UUID_ID_FORMAT, stringId);
            }
            return stringId.ToUpper();
        }

        /// <summary>
        /// Short alias used for every characteristic lookup. A characteristic missing from the
        /// model's map throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<HeadsetCharacteristic, string> C { get => Model.CharacteristicUuids; }

        protected BaseHeadset()
        {
            DiscoveredConnectableDevices = new List<BasePeripheral>();
        }

        public abstract int ScanTimeout { get; }

        public abstract bool IsBluetoothAvailable();

        public abstract void InitAdapter();

        /// <summary>
        /// Raw link state from the subclass. IsConnected and HandleReadWriteException both depend
        /// on it.
        /// </summary>
        protected abstract bool IsPeripheralConnected();

        public abstract Task<bool> Connect(BasePeripheral peripheral);

        public abstract void CancelConnect();

        /// <summary>
        /// Writes the four current and rate settings, or lets the special mode write its own, then
        /// the four settings common to all modes. The verification pass is started without await,
        /// so this method returns before that pass reads anything.
        /// </summary>
        private async Task WriteDefaultSettings() {
            var targetCurrent = GetTargetCurrent();
            var rampUpTime = GetRampUpTime();
            if (specialStimulationMode != null) {
                await specialStimulationMode.WriteDefaultSettings();
            } else {
                // In Active mode this writes 0.002, then 0.002 / 120, 0.002 / 15 and 0.002 / 6 as
                // the three rates.
                await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent); // current in A
                await WriteSetting(HeadsetSetting.CurrentRampUpRate, (float)(targetCurrent / rampUpTime));
                await WriteSetting(HeadsetSetting.CurrentRampDownRate, (float)(targetCurrent/ RAMP_DOWN_TIME));
                await WriteSetting(HeadsetSetting.CurrentQuickRampDown, (float)(targetCurrent / QUICK_RAMP_DOWN_TIME));
            }
            await WriteSetting(HeadsetSetting.UserDetectedThresholdResistance, 4000000.0f);
            await WriteSetting(HeadsetSetting.BatteryLowerProtectionLimit, 0.25f); // 25%
            // Each common value goes out as a float through the same five-byte Settings format, so
            // 1 here is sent as 1.0f.
            await WriteSetting(HeadsetSetting.DisableTickets, 1);
            await WriteSetting(HeadsetSetting.MaxStimulationTime, MAX_STIMULATION_TIME);

            CheckAndTrackDefaultSettings();
        }

        /// <summary>
        /// Reads each default setting back and reports mismatches to tracking. The expected values
        /// are recomputed from the current mode, so they match what WriteDefaultSettings just sent.
        /// </summary>
        async Task CheckAndTrackDefaultSettings()
        {
            if (specialStimulationMode != null)
            {
                // The check is not aware of special stimulation modes, so skip it in those modes
                return;
            }

            // After writing all settings, allow a delay since the headset has deep sleep mode which means it 
            // it can take a while to write the settings over bluetooth
            await Task.Delay(2000);

            var targetCurrent = GetTargetCurrent();
            var rampUpTime = GetRampUpTime();
            Stopwatch checkSettingsStopwatch = new Stopwatch();
            checkSettingsStopwatch.Start();
            await CheckAndTrackSetting(HeadsetSetting.TargetCurrent, targetCurrent);
            await CheckAndTrackSetting(HeadsetSetting.CurrentRampUpRate, (float)(targetCurrent / rampUpTime));
            await CheckAndTrackSetting(HeadsetSetting.CurrentRampDownRate, (float)(targetCurrent / RAMP_DOWN_TIME));
            await CheckAndTrackSetting(HeadsetSetting.CurrentQuickRampDown, (float)(targetCurrent / QUICK_RAMP_DOWN_TIME));
            await CheckAndTrackSetting(HeadsetSetting.UserDetectedThresholdResistance, 4000000.0f);
            await CheckAndTrackSetting(HeadsetSetting.BatteryLowerProtectionLimit, 0.25f);
            await CheckAndTrackSetting(HeadsetSetting.DisableTickets, 1);
            await CheckAndTrackSetting(HeadsetSetting.MaxStimulationTime, MAX_STIMULATION_TIME);

            checkSettingsStopwatch.Stop();
        }

        /// <summary>
        /// Reads only while connected. It reports to tracking when the value read back differs by
        /// more than 0.01 and swallows every exception, including a cancelled or timed-out read.
        /// </summary>
        async Task CheckAndTrackSetting(HeadsetSetting setting, float expectedValue)
        {
            try
            {
                if (IsConnected)
                {
                    var actualValue = await ReadSetting(setting);
                    if (Math.Abs(actualValue - expectedValue) > 0.01)
                    {
                        App.AppManager.TrackingManager.TrackDebugEvent("headset-setting-mismatch", new Segment.Model.Properties(){
                            { "setting", setting.ToString() },
                            { "expected-value", expectedValue },
                            { "actual-value", actualValue },
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Just ignore any errors
            }
        }

        public abstract Task ScanForPeripherals();
        public abstract Task StopScanForPeripherals();

        protected abstract void DisconnectBle();

        /// <summary>
        /// Without these subscriptions no battery, status, current, resistance, setting-reply or
        /// error-code updates reach OnUpdatedCharacteristicValue, and ReadSetting would always time
        /// out.
        /// </summary>
        private async Task SetNotifications()
        {
            await SetCharacteristicNotify(C[HeadsetCharacteristic.BatteryLevel], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.StimulationStatus], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.MeasuredCurrent], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.Resistance], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.Ticket], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.Settings], true);
            await SetCharacteristicNotify(C[HeadsetCharacteristic.ErrorCode], true);
        }

        /// <summary>
        /// The order matters: notifications come before the default settings so that later setting
        /// reads can get replies. IsConnected is set last, and only if the link survived all of the
        /// awaited steps.
        /// </summary>
        protected async Task OnConnected()
        {
            LastError = HeadsetErrorCode.NoError;
            disconnectWhenTakenOff = false;
            await ReadStimulationStatus();
            await SetNotifications();
            await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
            await WriteDefaultSettings();
            DeviceSerialNumber = await ReadDeviceSerialNumber();
            DeviceFirmwareRevision = await ReadDeviceFirmwareRevision();
            BatteryLevel = await ReadBatteryLevel();
            // The link can drop during the reads above. In that case the headset is left unmarked
            // and DisconnectReason is kept.
            if (!IsPeripheralConnected())
            {
                return;
            }
            DisconnectReason = null;
            IsConnected = true;
            App.AppManager.TrackingManager.TrackHeadsetConnected(DeviceSerialNumber, DeviceModelName);
        }

        /// <summary>
        /// Resets the connection flags and emits Stopped when needed, then forces the status to
        /// Unknown, cancels pending setting reads and raises Disconnected.
        /// </summary>
        protected void OnDisconnect()
        {
            IsConnecting = false;
            IsDisconnecting = false;
            IsConnected = false;
            // Cleared before the status change below, so the Unknown transition cannot take the
            // disconnect-on-removal branch and skip the stopped branch.
            disconnectWhenTakenOff = false;
            // During RampUp or CurrentHold, the change to Unknown does not raise Stopped, so it is
            // raised here. During a ramp down, the change to Unknown raises it instead, so it is
            // not raised twice.
            if (IsStimulating && !IsRampingDown)
            {
                NotifyStimulationStopped();
            }
            SetStimulationStatus(HeadsetStimulationStatus.Unknown);
            // A cancelled source makes an awaiting ReadSetting throw at once instead of running
            // out its timeout.
            foreach (var readCompletion in waitForSettingReadCompletions.Values.Where(readCompletion => readCompletion != null)) {
                readCompletion.TrySetCanceled();
            }
            NotifyDisconnected();
            App.AppManager.TrackingManager.TrackHeadsetDisconnected(DeviceSerialNumber, DisconnectReason);
        }

        /// <summary>
        /// Asks the headset to go Idle while the link is still up, then drops the link whatever the
        /// write result.
        /// </summary>
        public async Task Disconnect()
        {
            if (IsConnected)
            {
                await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
            }
            DisconnectBle();
        }

        /// <summary>
        /// Disconnects now if no user is on the headset and nothing is stimulating. Otherwise it
        /// arms disconnectWhenTakenOff so the link drops on the next step out of UserDetected.
        /// </summary>
        public async Task DisconnectWhenTakenOff()
        {
            if (IsConnected)
            {
                // Gives a WaitForUser headset 1.5 s to move to UserDetected before deciding.
                if (StimulationStatus == HeadsetStimulationStatus.WaitForUser)
                {
                    await Task.Delay(1500);
                }
                if (StimulationStatus != HeadsetStimulationStatus.UserDetected && !IsStimulating)
                {
                    await Disconnect();
                }
                else
                {
                    disconnectWhenTakenOff = true;
                }
            }
        }

        /// <summary>
        /// Routes each notification by comparing its UUID string with the model map. Status bytes
        /// go through SetStimulationStatus; battery, resistance and current values are cached and
        /// announced; setting replies complete waiting reads.
        /// </summary>
        protected async Task OnUpdatedCharacteristicValue(string characteristic, byte[] bytes)
        {
            if (characteristic == C[HeadsetCharacteristic.BatteryLevel])
            {
                BatteryLevel = bytes[0];
                NotifyBatteryLevelChanged(BatteryLevel);
            }
            else if (characteristic == C[HeadsetCharacteristic.Ticket])
            {
                // n/a
            }
            else if (characteristic == C[HeadsetCharacteristic.StimulationStatus])
            {
                // The byte is cast directly, so values the enum does not name pass through as
                // numbered statuses.
                HeadsetStimulationStatus status = (HeadsetStimulationStatus)bytes[0];
                await SetStimulationStatus(status);
            }
            else if (characteristic == C[HeadsetCharacteristic.Resistance])
            {
                try
                {
                    // BitConverter uses the platform byte order. Fewer than 4 bytes throws
                    // ArgumentException, which is tracked, and the cached resistance is kept.
                    Resistance = BitConverter.ToInt32(bytes, 0);
                    NotifyResistanceChanged(Resistance);
                }
                catch (ArgumentException)
                {
                    // An exception will be given if we don't get sufficient bytes
                    string message = $"Error reading resistance. Expected {4} bytes, got {bytes.Length}";
                    App.AppManager.TrackingManager.TrackError(new Exception(message), true);
                }
            }
            else if (characteristic == C[HeadsetCharacteristic.MeasuredCurrent])
            {
                try
                {
                    short actualMeasuredCurrent = BitConverter.ToInt16(bytes, 0);
                    specialStimulationMode?.OnMeasuredCurrent(actualMeasuredCurrent);
                    // The special mode sees the raw value first and may then substitute what is
                    // shown; without a special mode, the raw value is reported.
                    MeasuredCurrent = specialStimulationMode?.GetCurrentToReport(actualMeasuredCurrent) ?? actualMeasuredCurrent;
                    NotifyCurrentChanged(MeasuredCurrent, actualMeasuredCurrent);
                }
                catch (Exception)
                {
                    // An exception will be given if we don't get sufficient bytes
                    string message = $"Error reading measured current. Expected {2} bytes, got {bytes.Length}";
                    App.AppManager.TrackingManager.TrackError(new Exception(message), true);
                }
            }
            else if (characteristic == C[HeadsetCharacteristic.Settings])
            {
                // Reply layout: byte 0 is the setting index and bytes 1 to 4 are the float value,
                // the same layout WriteSetting sends.
                if (bytes.Length == 5)
                {
                    byte settingIndex = bytes[0];
                    var setting = (HeadsetSetting)settingIndex;
                    float value = BitConverter.ToSingle(bytes, 1);
                    // Replies that no ReadSetting is waiting for are dropped.
                    if (waitForSettingReadCompletions.ContainsKey(setting) && waitForSettingReadCompletions[setting] != null) {
                        waitForSettingReadCompletions[setting].TrySetResult(value);
                    }
                }
                else
                {
                    // We get here sometimes when connecting. We get an HeadsetSetting.MotionActivationLimit setting update of 3 bytes. This is
                    // normal and doesn't have any effect on anything so we're just ignoring it.
                }
            }
            else if (characteristic == C[HeadsetCharacteristic.ErrorCode])
            {
                byte errorCode = bytes[0];
            }
        }

        /// <summary>
        /// Counts RampUp, CurrentHold and both ramp-down statuses as stimulating; the waiting and
        /// detection statuses are not.
        /// </summary>
        public bool IsStimulating { get => StimulationStatus == HeadsetStimulationStatus.RampUp || StimulationStatus == HeadsetStimulationStatus.CurrentHold || StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
        public bool IsRamping { get => StimulationStatus == HeadsetStimulationStatus.RampUp || StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
        public bool IsRampingDown { get => StimulationStatus == HeadsetStimulationStatus.RampDown || StimulationStatus == HeadsetStimulationStatus.QuickRampDown; }
        public bool IsRampingUp { get => !IsRampingDown; }

        public bool IsWaitingForUser()
        {
            return StimulationStatus == HeadsetStimulationStatus.WaitForUser;
        }
        /// <summary>
        /// Returns 0 when the read returns null or fails with ReadWriteException. A failure also
        /// goes through HandleReadWriteException, which may drop the link.
        /// </summary>
        protected async Task<byte> ReadByteCharacteristicValue(string characteristic)
        {
            byte value = 0;
            try
            {
                byte[] bytes = await ReadCharacteristicValue(characteristic);
                if (bytes != null)
                {
                    value = bytes[0];
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return value;
        }

        /// <summary>
        /// short.MinValue marks a failed or null read, so callers can tell it apart from a real
        /// zero.
        /// </summary>
        protected async Task<short> ReadShortCharacteristicValue(string characteristic)
        {
            short value = short.MinValue;
            try
            {
                byte[] bytes = await ReadCharacteristicValue(characteristic);
                if (bytes != null)
                {
                    value = BitConverter.ToInt16(bytes, 0);
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return value;

        }

        /// <summary>
        /// int.MinValue marks a failed or null read.
        /// </summary>
        protected async Task<int> ReadIntCharacteristicValue(string characteristic)
        {
            int value = Int32.MinValue;
            try
            {
                byte[] bytes = await ReadCharacteristicValue(characteristic);
                if (bytes != null)
                {
                    value = BitConverter.ToInt32(bytes, 0);
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return value;
        }

        protected abstract Task<byte[]> ReadCharacteristicValue(string characteristic);
        protected abstract Task<bool> WriteCharacteristicValue(string characteristic, byte[] value);

        public abstract Task<bool> SetCharacteristicNotify(string characteristic, bool notify);

        /// <summary>
        /// Packs the setting index and the float bytes into one five-byte write. For example,
        /// TargetCurrent with 0.002f sends the index byte followed by the four BitConverter bytes
        /// of 0.002f. The result is false when the write fails.
        /// </summary>
        public async Task<bool> WriteSetting(HeadsetSetting setting, float value)
        {
            byte[] bytes = new byte[5]; // 1 for the setting+4 for the value
            bytes[0] = (byte)setting;
            byte[] valueBytes = BitConverter.GetBytes(value);
            for (int i = 0; i < 4; i++)
            {
                bytes[1 + i] = valueBytes[i];
            }
            bool written = false;
            try
            {
                written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Settings], bytes);
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return written;
        }

        /// <summary>
        /// Writes the one-byte setting index as a request and waits up to READ_TIMEOUT for the
        /// matching Settings notification. It returns 0.0f after a failed request or a timeout, and
        /// it throws if OnDisconnect cancels the wait.
        /// </summary>
        public async Task<float> ReadSetting(HeadsetSetting setting)
        {
            float value = 0.0f;

            byte[] bytes = new byte[1];
            bytes[0] = (byte)setting;
            bool written = false;
            // A still-pending source is reused, so two overlapping reads of the same setting both
            // finish on the same reply. A completed or missing source is replaced.
            if (!waitForSettingReadCompletions.TryGetValue(setting, out var pendingRead) || pendingRead == null || pendingRead.Task.IsCompleted)
            {
                waitForSettingReadCompletions[setting] = new TaskCompletionSource<float>();
            }
            Task<float> readCompletion = waitForSettingReadCompletions[setting].Task;
            try
            {
                written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Settings], bytes);
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }

            if (written)
            {
                // Task.Delay is only a timer, so a late reply still completes the source. A
                // following read then sees it completed and makes a new one.
                if (await Task.WhenAny(readCompletion, Task.Delay(READ_TIMEOUT)) == readCompletion)
                {
                    value = await readCompletion;
                }
                else
                {
                    HandleReadWriteException(new ReadWriteException("Timed out reading setting: " + setting.ToString()));
                }
            } else {
                HandleReadWriteException(new ReadWriteException("Failed to read setting: " + setting.ToString()));
            }
            return value;
        }

        /// <summary>
        /// Only requests the status. The cached StimulationStatus changes when the headset notifies
        /// the new value.
        /// </summary>
        public async Task<bool> WriteStimulationStatus(HeadsetStimulationStatus newStatus)
        {
            byte[] bytes = new byte[1];
            bytes[0] = (byte)newStatus;
            bool written = false;
            try
            {
                written = await WriteCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus], bytes);
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return written;
        }

        /// <summary>
        /// Returns the headset's status without updating StimulationStatus. A null payload or a
        /// failed read gives Unknown after HandleReadWriteException runs.
        /// </summary>
        public async Task<HeadsetStimulationStatus> ReadStimulationStatus()
        {
            HeadsetStimulationStatus status = HeadsetStimulationStatus.Unknown;
            try
            {
                byte[] bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.StimulationStatus]);
                if (bytes != null)
                {
                    status = (HeadsetStimulationStatus)bytes[0];
                }
                else
                {
                    throw new ReadWriteException("Failed to read stimulation status");
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return status;
        }

        /// <summary>
        /// Waits with no timeout for the next status change. It creates the source if none exists,
        /// and it clears the source afterwards so the next call waits for a fresh change.
        /// </summary>
        public async Task<HeadsetStimulationStatus> WaitForStatusChange()
        {
            if (waitForStatusChangeCompletion == null)
            {
                waitForStatusChangeCompletion = new TaskCompletionSource<HeadsetStimulationStatus>();
            }
            Task<HeadsetStimulationStatus> t = waitForStatusChangeCompletion.Task;
            await t;
            waitForStatusChangeCompletion = null;
            return t.Result;
        }

        /// <summary>
        /// Brings the headset to a status at or past WaitForElectrodes: a fault is reset to Idle,
        /// and Idle is moved on through a self-diagnostic. It throws if the final status read is
        /// not WaitForElectrodes, ElectrodesDetected, WaitForUser or UserDetected.
        /// </summary>
        public async Task StartWaitingForElectrodes()
        {
            if (IsStartingWaitingForElectrodes)
            {
                return;
            }
            IsStartingWaitingForElectrodes = true;
            try
            {
                HeadsetStimulationStatus status = await ReadStimulationStatus();
                if (status == HeadsetStimulationStatus.WaitForElectrodes ||
                    status == HeadsetStimulationStatus.ElectrodesDetected ||
                    status == HeadsetStimulationStatus.WaitForUser ||
                    status == HeadsetStimulationStatus.UserDetected)
                {
                    return;
                }
                if (status == HeadsetStimulationStatus.Fault)
                {
                    // We need to set the device to idle in order to start the self diagnostic
                    await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
                }
                status = await ReadStimulationStatus();
                if (status == HeadsetStimulationStatus.Idle)
                {
                    // The waiter is created before the write, so a status notification that
                    // arrives during the write completes it instead of being missed.
                    waitForStatusChangeCompletion = new TaskCompletionSource<HeadsetStimulationStatus>();
                    await WriteStimulationStatus(HeadsetStimulationStatus.SelfDiagnostic);
                    status = await WaitForStatusChange();
                    // The first change is expected to be SelfDiagnostic itself; the second is its
                    // outcome, and Fault there means the diagnostic failed.
                    if (status == HeadsetStimulationStatus.SelfDiagnostic)
                    {
                        status = await WaitForStatusChange();
                        if (status == HeadsetStimulationStatus.Fault)
                        {
                            throw new StimulationStatusException("Fault from self-diagnostic");
                        }
                    }
                }
                else if (status == HeadsetStimulationStatus.Fault)
                {
                    if (LastError == HeadsetErrorCode.ChargerConnected)
                    {
                        throw new ChargerConnectedException("Charger connected while trying to wait for electrodes.");
                    }
                }

                status = await ReadStimulationStatus();
                if (status != HeadsetStimulationStatus.WaitForElectrodes &&
                    status != HeadsetStimulationStatus.ElectrodesDetected &&
                    status != HeadsetStimulationStatus.WaitForUser &&
                    status != HeadsetStimulationStatus.UserDetected) {
                    throw new StimulationStatusException("Failed to wait for electrodes. Status is " + status.ToString());
                }
            }
            finally
            {
                IsStartingWaitingForElectrodes = false;
            }
        }

        /// <summary>
        /// Asks an ElectrodesDetected headset to wait for a user and checks the result. A fault is
        /// reset to Idle first. It throws unless the final read is WaitForUser or UserDetected.
        /// </summary>
        public async Task StartWaitingForUser()
        {
            if (IsStartingWaitingForUser)
            {
                return;
            }
            IsStartingWaitingForUser = true;
            try
            {
                HeadsetStimulationStatus status = await ReadStimulationStatus();
                if (status == HeadsetStimulationStatus.UserDetected || status == HeadsetStimulationStatus.WaitForUser)
                {
                    return;
                }
                else if (status == HeadsetStimulationStatus.Fault)
                {
                    await WriteStimulationStatus(HeadsetStimulationStatus.Idle);
                }
                status = await ReadStimulationStatus();
                if (status == HeadsetStimulationStatus.ElectrodesDetected)
                {
                    waitForStatusChangeCompletion = new TaskCompletionSource<HeadsetStimulationStatus>();
                    await WriteStimulationStatus(HeadsetStimulationStatus.WaitForUser);
                    status = await WaitForStatusChange();
                }
                else if (status == HeadsetStimulationStatus.Fault)
                {
                    // We might get a HeadsetErrorCode.ChargerConnected here because the device won't detect the electrodes
                    // while it's charging. In this case we throw a ChargerConnectedException.
                    if (LastError == HeadsetErrorCode.ChargerConnected)
                    {
                        throw new ChargerConnectedException("Charger connected while trying to wait for user.");
                    }
                }
                status = await ReadStimulationStatus();
                if (status != HeadsetStimulationStatus.WaitForUser &&
                    status != HeadsetStimulationStatus.UserDetected) {
                    throw new StimulationStatusException("Failed to wait for user. Status is " + status.ToString());
                }
            }
            finally
            {
                IsStartingWaitingForUser = false;
            }
        }

        /// <summary>
        /// Starts a ramp up only from UserDetected. IsTingling is set first, so GetRampUpTime and
        /// the stopwatch choice in SetStimulationStatus see the right session type.
        /// </summary>
        public async Task RampUp(bool isTingling = false)
        {
            IsTingling = isTingling;
            HeadsetStimulationStatus status = await ReadStimulationStatus();
            if (status == HeadsetStimulationStatus.UserDetected)
            {
                if (specialStimulationMode != null) {
                    await specialStimulationMode.OnRampUp();
                } else {
                    // The rate is written again before each ramp, because tingle and normal
                    // sessions take their time from different constants.
                    var rampUpRate = GetTargetCurrent() / GetRampUpTime();
                    await WriteSetting(HeadsetSetting.CurrentRampUpRate, (float)rampUpRate);
                }
                await WriteStimulationStatus(HeadsetStimulationStatus.RampUp);
            } 
            else
            {
                IsTingling = false;
                throw new NoUserDetectedException("No user detected when ramping up. Status is " + status.ToString());
            }
        }

        /// <summary>
        /// The special mode hook runs before the write so it can adjust settings before the headset
        /// starts ramping down.
        /// </summary>
        public async Task RampDown()
        {
            if (specialStimulationMode != null) {
                await specialStimulationMode.OnRampDown();
            }
            await WriteStimulationStatus(HeadsetStimulationStatus.RampDown);
        }

        /// <summary>
        /// A failed read yields byte 0, which is then cast like any other code.
        /// </summary>
        public async Task<HeadsetErrorCode> ReadErrorCode()
        {
            byte value = await ReadByteCharacteristicValue(C[HeadsetCharacteristic.ErrorCode]);
            HeadsetErrorCode error = HeadsetErrorCode.UnknownError;
            try
            {
                error = (HeadsetErrorCode)value;
                Console.WriteLine("Error code read: " + error.ToString());
            }
            catch (Exception)
            {
            }
            return error;
        }

        public async Task<int> ReadElectrodeResistance()
        {
            int value = await ReadIntCharacteristicValue(C[HeadsetCharacteristic.Resistance]);
            return value;
        }

        public async Task<byte> ReadBatteryLevel()
        {
            byte value = await ReadByteCharacteristicValue(C[HeadsetCharacteristic.BatteryLevel]);
            return value;
        }

        public async Task<short> ReadMeasuredCurrent()
        {
            short value = await ReadShortCharacteristicValue(C[HeadsetCharacteristic.MeasuredCurrent]);
            return value;
        }

        public async Task<short> ReadTargetCurrent()
        {
            short value = await ReadShortCharacteristicValue(C[HeadsetCharacteristic.TargetCurrent]);
            return value;
        }

        /// <summary>
        /// Sends two bytes of the pitch and two bytes of the duration, in the order BitConverter
        /// returns them. With wait set, it then delays for Duration milliseconds.
        /// </summary>
        public async Task<bool> PlaySound(HeadsetSound sound, bool wait)
        {
            byte[] durationBytes = BitConverter.GetBytes(sound.Duration);
            byte[] pitchBytes = BitConverter.GetBytes(sound.Pitch);
            byte[] bytes = new byte[4];
            bytes[0] = pitchBytes[0];
            bytes[1] = pitchBytes[1];
            bytes[2] = durationBytes[0];
            bytes[3] = durationBytes[1];
            bool written = await WriteCharacteristicValue(C[HeadsetCharacteristic.Sound], bytes);
            if (written && wait)
            {
                await Task.Delay(sound.Duration);
            }
            return written;
        }

        /// <summary>
        /// Each sound is awaited for its full duration, so the sounds play one after another and do
        /// not overlap.
        /// </summary>
        public async Task PlaySoundSequence(HeadsetSound[] sequence)
        {
            foreach (HeadsetSound sound in sequence)
            {
                await PlaySound(sound, true);
            }
        }

        /// <summary>
        /// Decodes the payload as ASCII. A failed read leaves an empty string.
        /// </summary>
        public async Task<string> ReadDeviceSerialNumber()
        {
            string serialNumber = "";
            try
            {
                byte[] bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.SerialNumber]);
                if (bytes != null)
                {
                    serialNumber = System.Text.Encoding.ASCII.GetString(bytes);
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return serialNumber;
        }

        public async Task<string> ReadDeviceFirmwareRevision()
        {
            string revisionNumber = "";
            try
            {
                byte[] bytes = await ReadCharacteristicValue(C[HeadsetCharacteristic.FirmwareRevision]);
                if (bytes != null)
                {
                    revisionNumber = System.Text.Encoding.ASCII.GetString(bytes);
                }
            }
            catch (ReadWriteException rwe)
            {
                HandleReadWriteException(rwe);
            }
            return revisionNumber;
        }

        public abstract Task<IDfuDevice> EnterDfuMode();

        public abstract IDfuDevice GetDfuDevice();
        public abstract void ExitDfuMode();

        /// <summary>
        /// Does nothing when not connected. It sends 2 for disconnect-and-sleep and 1 for
        /// disconnect only.
        /// </summary>
        public async Task ForceDisconnect(bool disconnectAndSleep)
        {
            if (IsConnected)
            {
                float value = disconnectAndSleep ? 2 : 1;
                await WriteSetting(HeadsetSetting.DisconnectFromPhone, value);
            }
        }

        public async Task SetMaxStimulationTime(float time)
        {
            await WriteSetting(HeadsetSetting.MaxStimulationTime, time);
        }

        /// <summary>
        /// The setting is a float flag, so any value of 0.9 or more counts as pressed. A failed
        /// read returns 0, which means not pressed.
        /// </summary>
        public async Task<bool> HasButtonBeenPressed() {
            var hasButtonBeenPressed = await ReadSetting(HeadsetSetting.ButtonHasBeenPressed);
            return hasButtonBeenPressed >= 0.9;
        }

        public async Task ResetButtonHasBeenPressedSetting()
        {
            await WriteSetting(HeadsetSetting.ButtonHasBeenPressed, 0.0f);
        }


        public async Task<float> GetMaxStimulationTime()
        {
            return await ReadSetting(HeadsetSetting.MaxStimulationTime);
        }

        /// <summary>
        /// Steps the headset's target up by 0.0001 A, with a 0.000001 margin for float rounding.
        /// For example, 0.0019 becomes 0.002 and is written, while 0.002 stays at 0.002.
        /// </summary>
        public async Task<float> IncreaseTargetCurrent()
        {
            float targetCurrent = await ReadSetting(HeadsetSetting.TargetCurrent);
            if (targetCurrent + 0.0001f <= MAX_CURRENT_LIMIT + 0.000001f)
            {
                targetCurrent += 0.0001f;
                await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
            }
            return targetCurrent;
        }

        /// <summary>
        /// Steps the target down by 0.0001 A and writes only if the result is at least -0.000001.
        /// The decremented value is returned whether or not it was written.
        /// </summary>
        public async Task<float> DecreaseTargetCurrent()
        {
            float targetCurrent = await ReadSetting(HeadsetSetting.TargetCurrent);
            targetCurrent -= 0.0001f;
            if (targetCurrent >= -0.000001f)
            {
                await WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
            }
            return targetCurrent;
        }

        /// <summary>
        /// Seconds of the current or last normal session. The time keeps its value after a stop
        /// until a RampUp restarts it or ResetStimulationStopwatch clears it.
        /// </summary>
        public float GetStimulationDuration()
        {
            return (float)StimulationStopwatch.ElapsedMilliseconds / 1000.0f;
        }

        public float GetTingleDuration()
        {
            return (float)TingleStopwatch.ElapsedMilliseconds / 1000.0f;
        }

        public void ResetStimulationStopwatch()
        {
            StimulationStopwatch.Reset();
            TingleStopwatch.Reset();
        }

        /// <summary>
        /// 0.002 A for every mode except LowActive, which uses 0.00005 A.
        /// </summary>
        public float GetTargetCurrent() {
            float currentLimitToUse = MAX_CURRENT;
            if (StimulationMode == HeadsetStimulationModes.LowActive)
            {
                currentLimitToUse = MAX_CURRENT_LOW_ACTIVE;
            }
            return currentLimitToUse;
        }

        /// <summary>
        /// Estimates seconds left from how far the current has moved toward its target. For
        /// example, MeasuredCurrent 1000 against 0.002 A gives a ratio of 0.5, which leaves (1 -
        /// 0.5) × 120 = 60 s in RampUp, 0.5 × 15 = 7.5 s in RampDown and 3 s in QuickRampDown.
        /// Other statuses return 0.
        /// </summary>
        public double GetRampTimeLeft()
        {
            double measuredCurrentRatio = GetMeasuredCurrentRatio();
            switch (StimulationStatus)
            {
                case HeadsetStimulationStatus.RampUp:
                    return (1.0 - measuredCurrentRatio) * GetRampUpTime();
                case HeadsetStimulationStatus.RampDown:
                    return measuredCurrentRatio * RAMP_DOWN_TIME;
                case HeadsetStimulationStatus.QuickRampDown:
                    return measuredCurrentRatio * QUICK_RAMP_DOWN_TIME;
                default:
                    break;
            }
            return 0.0;
        }

        public int GetRampUpTime() {
            if (IsTingling)
            {
                return RAMP_UP_TIME_TINGLE;
            }
            return RAMP_UP_TIME;
        }

        /// <summary>
        /// The divisor is the target in microamps, for example 0.002 × 1,000,000 = 2000.
        /// </summary>
        public double GetMeasuredCurrentRatio()
        {
            var currentLimitToUse = GetTargetCurrent();
            return MeasuredCurrent / (currentLimitToUse * 1000000.0);
        }

        /// <summary>
        /// Failures on a dropped link or during a disconnect are only logged. Otherwise the link is
        /// dropped and ReadWriteFailure is raised with the message and stack trace.
        /// </summary>
        protected void HandleReadWriteException(ReadWriteException readWriteException)
        {
            Console.WriteLine(readWriteException.Message);
            Console.WriteLine(readWriteException.StackTrace);
            if (!IsPeripheralConnected() || IsDisconnecting)
            {
                // We will get strange errors when we have disconnected while writing or reading a characteristic. We're just ignoring them. 
                return;
            }
            DisconnectBle();
            NotifyError(HeadsetErrorCode.ReadWriteFailure, readWriteException.Message + ", " + readWriteException.StackTrace);
        }

        /// <summary>
        /// Requires a connected headset, a UserDetected status and a battery level above the start
        /// limit.
        /// </summary>
        public bool IsRampUpAllowed()
        {
            if (IsConnected)
            {
                if (StimulationStatus == HeadsetStimulationStatus.UserDetected)
                {
                    if (IsBatteryEnoughToStart())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsBatteryEnoughToStart()
        {
            // Strictly greater, so 25 is refused and 26 is allowed.
            return BatteryLevel > MIN_BATTERY_START_LIMIT;
        }

        public bool IsBatteryLow()
        {
            return BatteryLevel < BATTERY_LOW_WARNING_LIMIT;
        }

        /// <summary>
        /// Only WaitForUser and UserDetected count; ElectrodesDetected does not, and neither does
        /// any status while disconnected.
        /// </summary>
        public bool AreElectrodesDetected()
        {
            if (IsConnected)
            {
                return StimulationStatus == HeadsetStimulationStatus.WaitForUser || StimulationStatus == HeadsetStimulationStatus.UserDetected;
            }
            return false;
        }

        protected void NotifyConnectableDeviceDiscovered(BasePeripheral peripheral)
        {
            DiscoveredConnectableDevices.Add(peripheral);
            // Events are queued to the main thread, so handlers run later and may see newer
            // property values than the ones current when the event was raised.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ConnectableDeviceDiscovered?.Invoke(peripheral);
            });
        }

        protected void NotifyDeviceDiscovered(BasePeripheral peripheral)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DeviceDiscovered?.Invoke(peripheral);
            });
        }

        protected void NotifyStimulationStarted()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StimulationStarted?.Invoke();
            });
        }

        protected void NotifyStimulationRampDown()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StimulationRampDown?.Invoke();
            });
        }

        protected void NotifyStimulationStopped()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StimulationStopped?.Invoke();
            });
        }

        protected void NotifyStimulationStatusChanged(HeadsetStimulationStatus status)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                StimulationStatusChanged?.Invoke(status);
            });
        }

        protected void NotifyDisconnected()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Disconnected?.Invoke();
            });
        }

        protected void NotifyError(HeadsetErrorCode error, string message = null)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnError?.Invoke(error, message??"");
            });
        }

        protected void NotifyBatteryLevelChanged(byte batteryLevel)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                BatteryLevelChanged?.Invoke(batteryLevel);
            });
        }

        protected void NotifyResistanceChanged(int resistance)
        {
            // Resistance is set here as well, so subclasses calling this directly also keep the
            // cached value in sync.
            Resistance = resistance;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ResistanceChanged?.Invoke(resistance);
            });
        }

        protected void NotifyCurrentChanged(short reportedCurrent, short actualCurrent)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CurrentChanged?.Invoke(reportedCurrent, actualCurrent);
            });
        }
    }
}
