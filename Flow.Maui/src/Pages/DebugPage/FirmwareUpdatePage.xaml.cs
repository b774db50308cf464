/*
 * A debug page that updates a headset's firmware over DFU. On appearing, it subscribes to headset
 * events, runs the Android Bluetooth permission flow and starts a scan. Each discovered peripheral
 * is either connected normally and checked against the backend for firmware, or, if it is already
 * in DFU mode, kept as the DFU device for a local update. Both update paths put a zip at one fixed
 * cache path and hand it to the DFU device: one downloads from the backend, the other copies a
 * picked file. DFU events drive the labels, and on Done the page tracks success and rescans;
 * isPageVisible stops loops, alerts and rescans once the page is hidden.
 */
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace Flow.Maui.Pages.DebugPage;

public partial class FirmwareUpdatePage : ContentPage
{
    /// <summary>
    /// Shared objects come from the app manager. The page attaches and detaches its own handlers on
    /// the headset but does not create or dispose these objects.
    /// </summary>
    private readonly BaseHeadset headset = App.AppManager.Headset;
    private readonly MainApiClient apiClient = App.AppManager.MainApiClient;
    private readonly AppInstanceModel appInstance = App.AppManager.AppInstance;
    private readonly SegmentManager trackingManager = App.AppManager.TrackingManager;
    private readonly FirmwareDownloader firmwareDownloader;
    /// <summary>
    /// Set when a DFU-mode headset is discovered or by EnterDfuMode. StartInstallation requires it,
    /// and DfuDevice_Done clears it.
    /// </summary>
    private IDfuDevice? dfuDevice = null;
    /// <summary>
    /// Last backend answer. Null means no update or a failed check, and it is passed unchanged to
    /// the downloader.
    /// </summary>
    private FirmwareUpdateModel? firmwareUpdateModel = null;
    /// <summary>
    /// Both update paths write to this single cache path, so each update overwrites the previous
    /// file.
    /// </summary>
    private readonly string tempFirmwareFilename;

    /// <summary>
    /// Revisions captured at connect time and at update start. They are reported only when an
    /// update succeeds.
    /// </summary>
    private string fromRevision = "";
    private string toRevision = "";

    /// <summary>
    /// Cleared in OnDisappearing. Async work checks it to stop the reconnect wait, suppress alerts
    /// and skip the rescan after the page is gone.
    /// </summary>
    private bool isPageVisible;

    public FirmwareUpdatePage()
    {
        InitializeComponent();
        // Buttons stay disabled until a connection, a DFU discovery or an update check enables
        // them.
        PerformUpdateButton.IsEnabled = false;
        PerformLocalUpdateButton.IsEnabled = false;
        tempFirmwareFilename = Path.Combine(FileSystem.CacheDirectory, "fw.zip");
        // The auth token is read once here; a missing token is passed as an empty string.
        firmwareDownloader = new FirmwareDownloader(apiClient.AuthToken ?? "");
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        isPageVisible = true;
        DeviceDisplay.KeepScreenOn = true;

        headset.InitAdapter();
        // Handlers are attached on every appearance and detached in OnDisappearing, so there is
        // one subscription per visible period.
        headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
        headset.Disconnected += Headset_Disconnected;
        headset.OnError += Headset_OnError;

        // Scanning starts even if permission was refused; the permission flow only shows an alert.
        await HandleAndroidLocationPermissions();
        await ScanForHeadset();
    }

    private async Task ScanForHeadset()
    {
        HeadsetStatusLabel.Text = "Headset status: Scanning...";
        CurrentFirmwareLabel.Text = "-";
        AvailableFirmwareLabel.Text = "-";

        // An existing connection is dropped first, and discovery restarts after one second. This
        // makes the discovery handler run again to refresh the labels and the update check.
        if (headset.IsConnected)
        {
            HeadsetStatusLabel.Text = "Headset status: Reconnecting...";
            await headset.Disconnect();
            await Task.Delay(1000);
        }

        await headset.ScanForPeripherals();
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        isPageVisible = false;
        headset.ExitDfuMode();
        await headset.StopScanForPeripherals();
        if (headset.IsConnected)
        {
            await headset.Disconnect();
        }
        headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
        headset.Disconnected -= Headset_Disconnected;
        headset.OnError -= Headset_OnError;
        DeviceDisplay.KeepScreenOn = false;
    }

    private async void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
    {
        // If Connect fails, the headset is checked for DFU mode. In DFU mode no firmware revision
        // is read and no backend check is made, so only the local update is enabled.
        var connected = await headset.Connect(peripheral);
        if (connected)
        {
            HeadsetStatusLabel.Text = "Headset status: Connected";
            await headset.StopScanForPeripherals();
            CurrentFirmwareLabel.Text = "Current FW: " + headset.DeviceFirmwareRevision;
            fromRevision = headset.DeviceFirmwareRevision;
            await CheckForUpdate();
        }
        else if (headset.IsInDfuMode)
        {
            HeadsetStatusLabel.Text = "Headset status: DFU device connected";
            await headset.StopScanForPeripherals();
            dfuDevice = headset.GetDfuDevice();
            PerformLocalUpdateButton.IsEnabled = true;
        }
        else
        {
            HeadsetStatusLabel.Text = "Headset status: Failed to connect";
        }
        // Every discovery outcome, including a failure, resets the update status and progress bar.
        UpdateStatusLabel.Text = "-";
        UpdateProgress.Progress = 0;
    }

    private async Task CheckForUpdate()
    {
        AvailableFirmwareLabel.Text = "Checking for update...";
        firmwareUpdateModel = await GetFirmwareInfoFromBackend();
        // Local update is enabled whether or not the backend offers firmware. The backend update
        // button needs a non-null model.
        PerformLocalUpdateButton.IsEnabled = true;
        if (firmwareUpdateModel is null)
        {
            AvailableFirmwareLabel.Text = "No update available";
        }
        else
        {
            AvailableFirmwareLabel.Text = $"Available FW: {firmwareUpdateModel?.Version} ({firmwareUpdateModel?.VersionName})";
            PerformUpdateButton.IsEnabled = true;
        }
    }

    private void Headset_Disconnected()
    {
        HeadsetStatusLabel.Text = "Headset status: Disconnected";
        CurrentFirmwareLabel.Text = "-";
        // Only the backend button is disabled. The local update handler rescans by itself when the
        // headset is not connected.
        PerformUpdateButton.IsEnabled = false;
    }

    private async void Headset_OnError(HeadsetErrorCode errorCode, string exceptionMessage)
    {
        await AlertIfVisible(this, "Headset error", $"Error code: {errorCode}, {exceptionMessage}", Lang.Alert_close);
    }

    private async void PerformUpdateButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            UpdateStatusLabel.Text = "Downloading FW from backend...";
            // The download finishes before DFU mode is entered, so a failed download leaves the
            // headset in normal mode. A failure in either step reaches the catch below.
            await firmwareDownloader.DownloadFirmware(firmwareUpdateModel, tempFirmwareFilename);

            UpdateStatusLabel.Text = "Entering DFU mode...";
            dfuDevice = await headset.EnterDfuMode();
            // StartInstallation handles its own errors, so toRevision is set even when the
            // installation did not start.
            StartInstallation(tempFirmwareFilename);
            toRevision = firmwareUpdateModel?.Version ?? "";
        }
        catch (Exception ex)
        {
            UpdateStatusLabel.Text = "Update failed.";
            await AlertIfVisible(this, "Error", ex.Message, "OK");
        }
    }

    private async void PerformLocalUpdateButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            await HandleAndroidStoragePermissions();
            var selectedFileName = await SelectLocalFile();
            // A cancelled picker yields an empty string, and the handler then does nothing.
            if (selectedFileName.HasValue())
            {
                await CopyFile(selectedFileName, tempFirmwareFilename);
                if (!headset.IsConnected)
                {
                    await ScanForHeadset();
                }

                // With no DFU device yet, the loop polls every 100 ms until the headset connects
                // or the page is hidden. Leaving the page returns silently without updating.
                if (dfuDevice is null)
                {
                    while (!headset.IsConnected && isPageVisible)
                    {
                        UpdateStatusLabel.Text = "Waiting for headset to reconnect...";
                        await Task.Delay(100);
                    }
                    if (!headset.IsConnected)
                    {
                        return;
                    }
                    UpdateStatusLabel.Text = "Entering DFU mode...";
                    dfuDevice = await headset.EnterDfuMode();
                }
                StartInstallation(tempFirmwareFilename);
                // A local file has no known version, so tracking records "unknown".
                toRevision = "unknown";
            }
        }
        catch (Exception ex)
        {
            UpdateStatusLabel.Text = "Update failed.";
            await AlertIfVisible(this, "Error", ex.Message, "OK");
        }
    }

    private async Task<string> SelectLocalFile()
    {
        var result = await FilePicker.Default.PickAsync();
        // A cancelled pick returns null, which is mapped to an empty string.
        return result?.FullPath ?? "";
    }

    private async Task CopyFile(string sourceFileName, string destFileName)
    {
        // Any earlier temp file is removed before copying, so the result is exactly the picked
        // file.
        if (File.Exists(destFileName))
        {
            File.Delete(destFileName);
        }
        await using FileStream sourceStream = new(sourceFileName, FileMode.Open, System.IO.FileAccess.Read);
        await using FileStream destStream = new(destFileName, FileMode.Create, System.IO.FileAccess.ReadWrite);
        await sourceStream.CopyToAsync(destStream);
    }

    /// <summary>
    /// Synchronous. Handlers are attached before StartInstallation, so progress and completion
    /// events from the start are received. Errors set the status and show an alert that is not
    /// awaited.
    /// </summary>
    private void StartInstallation(string fileName)
    {
        try
        {
            // Thrown only to reach the catch below and report a missing DFU device to the user.
            if (dfuDevice == null) throw new ArgumentException("dfuDevice is null");

            dfuDevice.Progress += DfuDevice_Progress;
            dfuDevice.Error += DfuDevice_Error;
            dfuDevice.Done += DfuDevice_Done;
            dfuDevice.StartInstallation(fileName);
            UpdateStatusLabel.Text = "Updating headset...";
            // Both buttons stay disabled until a later discovery or update check re-enables them.
            PerformUpdateButton.IsEnabled = false;
            PerformLocalUpdateButton.IsEnabled = false;
        }
        catch (Exception e)
        {
            UpdateStatusLabel.Text = "Update failed.";
            AlertIfVisible(this, "Error", e.Message, "OK");
        }
    }

    private void DfuDevice_Progress(double progress)
    {
        UpdateProgress.Progress = progress;
    }

    private void DfuDevice_Error(long errorCode, string message)
    {
        UpdateStatusLabel.Text = "DFU Error: " + message;
    }

    private async void DfuDevice_Done(bool success)
    {
        UpdateStatusLabel.Text = success ? "Update succeeded!" : "Update failed";
        // DFU mode is left for both success and failure.
        headset.ExitDfuMode();
        if (dfuDevice is not null)
        {
            // Handlers are detached from this device before its reference is dropped. A later
            // session then subscribes a fresh device without doubled events.
            dfuDevice.Progress -= DfuDevice_Progress;
            dfuDevice.Error -= DfuDevice_Error;
            dfuDevice.Done -= DfuDevice_Done;
        }
        dfuDevice = null;
        if (success)
        {
            // Only successful updates are tracked, using the revisions saved at connect time and
            // at update start.
            trackingManager.TrackHeadsetFirmwareUpdated(headset.DeviceSerialNumber, fromRevision, toRevision);
        }
        HeadsetStatusLabel.Text = "Waiting...";
        // The rescan waits a fixed five seconds and is skipped if the page has been left
        // meanwhile.
        await Task.Delay(5000);
        if (isPageVisible)
        {
            await ScanForHeadset();
        }
    }

    private async Task<FirmwareUpdateModel?> GetFirmwareInfoFromBackend()
    {
        try
        {
            // Sends the serial number, current revision, local time-zone display name, app details
            // and model name. CheckForUpdate treats a null FirmwareUpdate as no update available.
            var f = await apiClient.InitStimulation(headset.DeviceSerialNumber,
                   headset.DeviceFirmwareRevision,
                   TimeZoneInfo.Local.DisplayName,
                   appInstance?.Platform ?? "",
                   appInstance?.AppId ?? "",
                   appInstance?.AppVersion ?? "",
                   App.AppManager.Headset.Model.ModelName,
                   false);
            return f.FirmwareUpdate;
        }
        catch (NetworkException ex)
        {
            // Network failures use the shared network alert and other failures a generic alert.
            // Both return null, so the label shows no update available.
            await ShowNetworkErrorIfVisible(ex);
            return null;
        }
        catch (Exception ex)
        {
            AlertIfVisible(this, "Error", ex.Message, "OK");
            return null;
        }
    }

    private async Task AlertIfVisible(Page page, string title, string message, string firstButton)
    {
        // Alerts are dropped silently while the page is hidden.
        if (isPageVisible)
        {
            await Alert.Show(page, title, message, firstButton, null);
        }
    }

    private async Task ShowNetworkErrorIfVisible(NetworkException ex)
    {
        if (isPageVisible)
        {
            await Alert.ShowFromException(ex);
        }
    }

    private async Task HandleAndroidLocationPermissions()
    {
        // On other platforms no permission check runs here.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            var detector = new SettingsDetector();
            var status = await detector.CheckBlePermissionStatus();
            if (status != PermissionStatus.Granted)
            {
                var requestResponse = await detector.RequestBlePermission();
                if (requestResponse != PermissionStatus.Granted)
                {
                    // After a refusal, the alert text depends on whether BLE needs location
                    // permission on this device.
                    if (detector.NeedLocationPermissionForBle())
                    {
                        await Application.Current!.MainPage!.DisplayAlert(
                          Lang.Permission_required_alert_title,
                          Lang.Permission_access_location_denied,
                          Lang.Alert_ok);
                    }
                    else
                    {
                        await Application.Current!.MainPage!.DisplayAlert(
                          Lang.Permission_required_alert_title,
                          Lang.Permission_access_bluetooth_denied,
                          Lang.Alert_ok);
                    }
                }
            }
        }
    }

    private async Task HandleAndroidStoragePermissions()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            // The permission is requested directly. A refusal only shows an alert, and the caller
            // still opens the file picker.
            var status = await Permissions.RequestAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
            {
                string message = "You need to enable local storage permissions for the app to be able to do update firmware from a local file";
                await Application.Current!.MainPage!.DisplayAlert(
                    Lang.Permission_required_alert_title,
                    message,
                    Lang.Alert_ok);
            }
        }
    }
}
