/*
 * Lets the user scan for nearby Bluetooth headsets and open a stimulation page for the one they
 * pick. When the page appears, it keeps the screen on, initialises the app-wide headset adapter,
 * subscribes to discovery events and starts scanning. Leaving the page reverses all of this. Each
 * discovered peripheral is added to a set, and the button list is rebuilt from that set, strongest
 * signal first.
 */
using Flow.Maui.Headset;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Flow.Maui.Pages.DebugPage;

public partial class HeadsetScanningPage : BasePage
{
    /// <summary>
    /// The headset comes from the app-wide manager, so the stimulation mode set here and its
    /// connection state are not private to this page.
    /// </summary>
    private readonly BaseHeadset headset = App.AppManager.Headset;
    /// <summary>
    /// Repeat reports of a peripheral collapse into one entry only as far as BasePeripheral's
    /// equality treats them as equal.
    /// </summary>
    private HashSet<BasePeripheral> devices = new HashSet<BasePeripheral>();

    public HeadsetScanningPage(HeadsetStimulationModes stimulationMode = HeadsetStimulationModes.Active)
    {
        InitializeComponent();
        headset.SetStimulationMode(stimulationMode); 
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        DeviceDisplay.KeepScreenOn = true;
        headset.InitAdapter();
        // The matching unsubscribe in OnDisappearing stops handlers piling up across repeated
        // visits to the page.
        headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
        await StartScanning();
    }

    async Task StartScanning()
    {
        if (headset.IsBluetoothAvailable())
        {
            await HandleAndroidLocationPermissions();

            if (headset.IsConnected)
            {
                StatusLabel.Text = "Disconnecting headset...";
                await headset.Disconnect();
                await Task.Delay(1000);
            }
            StatusLabel.Text = "Scanning...";
            await headset.ScanForPeripherals();
        }
        else
        {
            StatusLabel.Text = "Enable Bluetooth";
        }
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        await headset.StopScanForPeripherals();
        StatusLabel.Text = " ";
        DeviceList.Children.Clear();
        devices.Clear();
        headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
        DeviceDisplay.KeepScreenOn = false;
    }

    private async void RefreshButton_Clicked(object sender, EventArgs e)
    {
        StatusLabel.Text = " ";
        // Scanning is stopped before the list and set are cleared. The method then waits 200 ms
        // and scans again, so the list restarts empty.
        await headset.StopScanForPeripherals();
        DeviceList.Children.Clear();
        devices.Clear();
        await Task.Delay(200);
        await StartScanning();
    }

    private void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
    {
        devices.Add(peripheral);
        RefreshDeviceList();
    }

    private void RefreshDeviceList()
    {
        DeviceList.Children.Clear();
        // Sorting by negated RSSI puts the strongest signal first. For example, -40 gives the key
        // 40 and -70 gives 70, so the -40 device is listed above the -70 one.
        foreach (var device in devices.OrderBy(device => -device.Rssi))
        {
            Button button = new Button();
            button.Text = device.Id + " (rssi: " + device.Rssi.ToString() + ")";
            button.VerticalOptions = LayoutOptions.Center;
            button.HorizontalOptions = LayoutOptions.Center;
            button.Margin = new Thickness(5);

            // Each lambda captures its own loop device, so a tap opens a StimulationPage for that
            // button's peripheral.
            button.Clicked += (object sender, EventArgs args) =>
            {
                Navigation.PushAsync(new StimulationPage(device));
            };

            DeviceList.Children.Add(button);
        }
    }

    /// <summary>
    /// On Android only, this checks BLE permission and requests it if it is missing. If it is still
    /// refused, an alert about either location or Bluetooth is shown. Scanning continues afterwards
    /// whatever the outcome.
    /// </summary>
    private async Task HandleAndroidLocationPermissions()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            var settingsDetector = new Utils.SettingsDetector();

            var status = await settingsDetector.CheckBlePermissionStatus();
            if (status != PermissionStatus.Granted)
            {
                var requestResponse = await settingsDetector.RequestBlePermission();
                if (requestResponse != PermissionStatus.Granted)
                {
                    if (settingsDetector.NeedLocationPermissionForBle())
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_location_denied, Localization.Lang.Alert_ok);
                    }
                    else
                    {
                        await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert(Localization.Lang.Permission_required_alert_title, Localization.Lang.Permission_access_bluetooth_denied, Localization.Lang.Alert_ok);
                    }
                }
            }
        }
    }
}
