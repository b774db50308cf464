/*
 * Shows a debug screen that connects the app's headset to a chosen peripheral, displays its device
 * info, battery, resistance and current, and lets buttons drive stimulation. OnAppearing
 * subscribes the page to headset events and then starts connecting; OnDisappearing ramps down any
 * active stimulation, disconnects and unsubscribes. After a successful connection the page asks
 * the headset to wait for electrodes. From then on, status events move it forward:
 * ElectrodesDetected leads to waiting for the user, and Fault goes back to waiting for electrodes.
 */
using Flow.Maui.Headset;
using Flow.Maui.Localization;

namespace Flow.Maui.Pages.DebugPage;

public partial class StimulationPage : BasePage
{
    private readonly BasePeripheral selectedDevice;
    /// <summary>
    /// Taken from the app manager rather than created here, so every handler added in OnAppearing
    /// must be removed in OnDisappearing.
    /// </summary>
    private readonly BaseHeadset headset = App.AppManager.Headset;
    /// <summary>
    /// Read from the TargetCurrent setting once connected and zero before that. The labels multiply
    /// it by 1,000,000, so 0.0015 displays as 1500.
    /// </summary>
    private float maxCurrent;
    /// <summary>
    /// Stops a second alert from stacking on one already open; errors arriving meanwhile are
    /// dropped, not queued.
    /// </summary>
    private bool isErrorShowing = false;

    public StimulationPage(BasePeripheral selectedDevice)
    {
        InitializeComponent();

        this.selectedDevice = selectedDevice;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // prevent the screen from going black
        DeviceDisplay.KeepScreenOn = true;

        headset.InitAdapter();

        headset.ResistanceChanged += Headset_ResistanceChanged;
        headset.Disconnected += Headset_Disconnected;
        headset.CurrentChanged += Headset_CurrentChanged;
        headset.BatteryLevelChanged += Headset_BatteryLevelChanged;
        headset.StimulationStatusChanged += Headset_StimulationStatusChanged;
        headset.OnError += Headset_OnError;

        // ConnectToDevice is async void, so OnAppearing returns before the connection attempt
        // finishes.
        ConnectToDevice(selectedDevice);
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();

        if (headset.IsConnected)
        {
            // Stimulation is ramped down and awaited before disconnecting, so the headset is not
            // left mid-stimulation.
            if (headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold ||
                headset.StimulationStatus == HeadsetStimulationStatus.RampUp)
            {
                await headset.RampDown();
            }

            await headset.Disconnect();
        }

        // Handlers stay attached during the awaits above, so status changes from the ramp-down and
        // disconnect still update the labels.
        headset.ResistanceChanged -= Headset_ResistanceChanged;
        headset.Disconnected -= Headset_Disconnected;
        headset.CurrentChanged -= Headset_CurrentChanged;
        headset.BatteryLevelChanged -= Headset_BatteryLevelChanged;
        headset.StimulationStatusChanged -= Headset_StimulationStatusChanged;
        headset.OnError -= Headset_OnError;

        DeviceDisplay.KeepScreenOn = false;
    }

    private async void Headset_OnError(HeadsetErrorCode errorCode, string exceptionMessage)
    {
        if (isErrorShowing) { return; }

        isErrorShowing = true;
        await Alert.Show(this, "Headset error", $"Error code: {errorCode}, {exceptionMessage}", Lang.Alert_close);
        isErrorShowing = false;
    }

    private async void StartButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // When ramp-up is not allowed, the click does nothing and shows no message.
            if (headset.IsRampUpAllowed())
            {
                await SetMaxStimulationTime();
                await headset.RampUp(false);
            }
        }
        catch (HeadsetException ex)
        {
            await Alert.Show(this, Lang.App_Headset_error, ex.Message, Lang.Alert_close);
        }
    }

    private async Task SetMaxStimulationTime()
    {
        try
        {
            // Unparsable text is ignored, and a zero or negative value is not written. In either
            // case, the value read back from the headset then replaces the entry, so "abc" becomes
            // the headset's current limit.
            var maxStimulationTime = float.Parse(MaxStimulationTimeEntry.Text);
            if (maxStimulationTime > 0)
            {
                await headset.SetMaxStimulationTime(maxStimulationTime);
            }
        }
        catch (FormatException)
        {
        }
        var maxStimulationTimeFromHeadset = await headset.GetMaxStimulationTime();
        MaxStimulationTimeEntry.Text = maxStimulationTimeFromHeadset.ToString();
    }

    private async void PauseButton_Clicked(object sender, EventArgs e)
    {
        // Pause acts only while ramping up or holding current; in any other state it is ignored.
        if (headset.StimulationStatus == HeadsetStimulationStatus.CurrentHold ||
           headset.StimulationStatus == HeadsetStimulationStatus.RampUp)
        {
            await headset.RampDown();
        }
    }

    private async void ForceDisconnectButton_Clicked(object sender, EventArgs e)
    {
        // The two force-disconnect buttons differ only in the flag passed here.
        await headset.ForceDisconnect(false);
    }

    private async void ForceDisconnectAndSleepButton_Clicked(object sender, EventArgs e)
    {
        await headset.ForceDisconnect(true);
    }

    private void Headset_BatteryLevelChanged(byte batteryLevel)
    {
        BatteryLabel.Text = $"Battery: {batteryLevel}%";
    }

    private void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
    {
        ReportedCurrentLabel.Text = $"Reported Current: {reportedCurrent}/{Math.Round(maxCurrent * 1000000)}";
        ActualCurrentLabel.Text = $"Actual Current: {actualCurrent}/{Math.Round(maxCurrent * 1000000)}";
    }

    /// <summary>
    /// Does nothing, so the labels keep their last values after a disconnect.
    /// </summary>
    private void Headset_Disconnected() { }

    private void Headset_ResistanceChanged(int resistance)
    {
        ResistanceLabel.Text = $"Resistance: {resistance} Ohm";
    }

    private async void ConnectToDevice(BasePeripheral peripheral)
    {
        StatusLabel.Text = "Connecting...";

        var connected = await headset.Connect(peripheral);

        if (connected)
        {
            StatusLabel.Text = "Connected...";
            // Scanning is stopped only after the connection succeeds.
            await headset.StopScanForPeripherals();

            ModelLabel.Text = "Model: " + headset.DeviceModelName;
            FirmwareRevisionLabel.Text = "Firmware: " + headset.DeviceFirmwareRevision;
            SerialNumberLabel.Text = "BLE Id: " + headset.DeviceSerialNumber;
            // Preset to the constant rather than read from the headset; pressing Start reads the
            // real value back.
            MaxStimulationTimeEntry.Text = BaseHeadset.MAX_STIMULATION_TIME.ToString();

            // Read before waiting for electrodes, so current labels have their limit once
            // stimulation starts.
            maxCurrent = await headset.ReadSetting(HeadsetSetting.TargetCurrent);
            await EnterWaitForElectrodes();
        }
        else
        {
            StatusLabel.Text = "Failed to connect";
        }

    }

    public async void Headset_StimulationStatusChanged(HeadsetStimulationStatus status)
    {
        StatusLabel.Text = status.ToString();

        // Statuses other than the two handled cases only update the label.
        if (headset.IsConnected)
        {
            switch (status)
            {
                case HeadsetStimulationStatus.ElectrodesDetected:
                    await EnterWaitForUser();
                    break;
                case HeadsetStimulationStatus.Fault:
                    await EnterWaitForElectrodes();
                    break;
                case HeadsetStimulationStatus.UserDetected:
                    break;
            }
        }
    }

    private async Task EnterWaitForElectrodes()
    {
        try
        {
            await headset.StartWaitingForElectrodes();
        }
        catch (StimulationStatusException ex)
        {
            // Only StimulationStatusException is turned into an alert; other exceptions are not
            // caught here.
            await Alert.Show(this, Lang.App_Headset_error, ex.Message, Lang.Alert_close);
        }
    }

    private async Task EnterWaitForUser()
    {
        try
        {
            await headset.StartWaitingForUser();
        }
        catch (StimulationStatusException ex)
        {
            await Alert.Show(this, Lang.App_Headset_error, ex.Message, Lang.Alert_close);
        }
    }

    private async void DisconnectFromApp_Clicked(object sender, EventArgs e)
    {
        await headset.DisconnectWhenTakenOff();
    }

    private async void GotoIdleButton_Clicked(object sender, EventArgs e)
    {
        // Writes Idle directly, without checking or ramping down the current state.
        await headset.WriteStimulationStatus(HeadsetStimulationStatus.Idle);
    }

    private async void WaitForElectrodesButton_Clicked(object sender, EventArgs e)
    {
        // Waiting for electrodes is entered from this button only while the headset is Idle.
        if (headset.StimulationStatus == HeadsetStimulationStatus.Idle)
        {
            await EnterWaitForElectrodes();
        }
    }
}
