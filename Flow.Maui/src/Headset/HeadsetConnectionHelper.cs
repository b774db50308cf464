/*
 * Runs one headset connection attempt and, optionally, the server-side stimulation setup that
 * follows it. First it polls every 2000 ms until Bluetooth is available and, on Android, BLE
 * permission is granted. Then it scans and retries the scan every ScanTimeout milliseconds. The
 * connection itself happens in the ConnectableDeviceDiscovered handler, which completes a
 * TaskCompletionSource that ConnectHeadsetInternal is awaiting. Progress is reported through
 * ConnectionStateChanged. Each completion source is created once per instance and can complete
 * only once, so a later attempt on the same instance gets the first outcome back at once.
 */
using System;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.SubPages;
using Flow.Maui.SubPages.Licensing;
using Flow.Maui.Utils;
using Flow.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Flow.Maui.Headset;

public class HeadsetConnectionHelper : IDisposable
{

    /// <summary>
    /// Set when an alert has been shown for an API error, or when stimulation is disabled for the
    /// user. It is reset at the start of every attempt.
    /// </summary>
    public bool IsUnexpectedError { get; private set; } = false;

    public bool WasLicenseActivatedNow { get; private set; } = false;

    public bool WasFirmwareUpdatePageShown { get; private set; } = false;

    /// <summary>
    /// This is re-read from App.AppManager on every access, whereas stimulationSession is captured
    /// once, when the instance is constructed. The constructor subscribes to whatever headset is
    /// current at that moment, and Dispose unsubscribes from whatever headset is current when it
    /// runs.
    /// </summary>
    private BaseHeadset headset => App.AppManager.Headset;

    private readonly StimulationSessionController stimulationSession = App.AppManager.CurrentStimulationSession;

    private Utils.Timer checkBluetoothTimer;

    private Utils.Timer headsetScanningTimer;

    /// <summary>
    /// Completed with true by the Bluetooth polling timer once scanning is allowed, and with false
    /// by CancelConnection. TrySetResult ignores every completion after the first.
    /// </summary>
    private readonly TaskCompletionSource<bool> bluetoothWaitingCompletion = new TaskCompletionSource<bool>();

    /// <summary>
    /// Completed with true when Connect succeeds, and with false on cancellation or when the
    /// headset is found in DFU mode.
    /// </summary>
    private readonly TaskCompletionSource<bool> headsetScanningCompletion = new TaskCompletionSource<bool>();
    private readonly SubPageContainer subPageContainer;

    public const int VERIFYING_ACTIVATION_CODE_MIN_TIME = 2000;
    public const int YOURE_ALL_SET_MIN_TIME = 2000;

    public HeadsetConnectionHelper(SubPageContainer subPageContainer)
    {
        this.subPageContainer = subPageContainer;
        // ScanForPeripherals does not return the discovered device, so connecting is driven by
        // this event. Dispose must run to remove the subscription; otherwise the headset keeps
        // calling into this helper.
        headset.ConnectableDeviceDiscovered += Headset_ConnectableDeviceDiscovered;
    }

    public void Dispose()
    {
        headset.ConnectableDeviceDiscovered -= Headset_ConnectableDeviceDiscovered;
        checkBluetoothTimer?.Stop();
        headsetScanningTimer?.Stop();
    }

    /// <summary>
    /// Returns false when no connection is made, and also when InitStimulation refuses stimulation.
    /// Because an already-connected headset skips straight to true, initialisation still runs in
    /// that case.
    /// </summary>
    public async Task<bool> ConnectAndInitHeadset()
    {
        bool connected = await ConnectHeadsetInternal();
        if (!connected)
            return false;

        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Initializing, Lang.ConnectHeadset_ConnectingHeadset);
        bool isStimulationAllowed = await InitStimulation();
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
        return isStimulationAllowed;
    }

    /// <summary>
    /// Connects only. The stimulation API is never called, so the license and firmware flags stay
    /// false.
    /// </summary>
    public async Task<bool> ConnectHeadset()
    {
        bool connected = await ConnectHeadsetInternal();
        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
        return connected;
    }

    /// <summary>
    /// The timer is stopped before its completion is set to false, so a later tick cannot report
    /// true. Completing both sources makes a pending ConnectHeadsetInternal return false from
    /// whichever phase it is waiting in.
    /// </summary>
    public async Task CancelConnection()
    {
        checkBluetoothTimer?.Stop();
        bluetoothWaitingCompletion.TrySetResult(false);

        // stops waiting for Android/iOS system bluetooth dialog
        await headset.StopScanForPeripherals();

        headsetScanningTimer?.Stop();
        headsetScanningCompletion.TrySetResult(false);
    }


    private async Task<bool> ConnectHeadsetInternal()
    {
        // The result flags describe only the current attempt, so they are cleared before any early
        // return.
        IsUnexpectedError = false;
        WasLicenseActivatedNow = false;
        WasFirmwareUpdatePageShown = false;

        // This returns without raising any state event; the public callers raise Done afterwards.
        if (headset.IsConnected)
        {
            return true;
        }

        ////////////////////////////////////////
        //////////  PREPARE BLUETOOTH  /////////
        ////////////////////////////////////////
        {
            // On failure, IsBluetoothScanningAllowed has already raised ScanningError with the
            // reason, so the UI can show it while polling continues.
            if (!await IsBluetoothScanningAllowed())
            {
                await StartBluetoothWaitingLoop();

                bool isBluetoothReady = await bluetoothWaitingCompletion.Task;
                if (!isBluetoothReady)
                {
                    ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
                    return false;
                }
            }
        }

        ////////////////////////////////////////
        /////////////  SCAN HEADSET  ///////////
        ////////////////////////////////////////
        {
            ConnectionStateChanged?.Invoke(HeadsetConnectionState.Scanning, Lang.ConnectHeadset_ScanningHeadset);

            // This starts scanning and returns immediately. The result comes from
            // Headset_ConnectableDeviceDiscovered or CancelConnection.
            StartHeadsetScanningLoop();
            bool hasFoundHeadset = await headsetScanningCompletion.Task;
            if (!hasFoundHeadset)
            {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.Done, "");
                return false;
            }
        }

        return true;
    }

    private async Task<bool> IsBluetoothScanningAllowed()
    {
        // Availability is checked first, so a user with Bluetooth turned off sees that message
        // rather than the permission message.
        if (!headset.IsBluetoothAvailable())
        {
            ConnectionStateChanged?.Invoke(HeadsetConnectionState.ScanningError, Lang.ConnectHeadset_EnableBluetooth);
            return false;
        }

        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            var settingsDetector = new SettingsDetector();

            var blePermission = await settingsDetector.CheckBlePermissionStatus();
            if (blePermission != PermissionStatus.Granted)
            {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.ScanningError, settingsDetector.GetLocationDeniedMessage());
                return false;
            }
        }

        return true;
    }

    private async Task StartBluetoothWaitingLoop()
    {
        // Each tick calls IsBluetoothScanningAllowed again, which raises ScanningError again while
        // the check keeps failing. The callback stops its own timer once scanning is allowed.
        checkBluetoothTimer = new Utils.Timer(async (s, e) =>
       {
           // step 1: check if bluetooth is enabled
           bool isScanningAllowed = await IsBluetoothScanningAllowed();
           if (isScanningAllowed)
           {
               checkBluetoothTimer?.Stop();
               bluetoothWaitingCompletion.TrySetResult(true);
           }
           else
           {

           }
       }, 2000);
        await checkBluetoothTimer.Start();
    }

    private void StartHeadsetScanningLoop()
    {
        // allow headset scanning timer to run only once
        headsetScanningTimer = new Utils.Timer((s, e) =>
        {
            if (!headset.IsConnected)
            {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.ScanningTimeoutNoDevice, Lang.ConnectHeadset_ScanningHeadset);
                headset.ScanForPeripherals();
            }
            else
                headsetScanningTimer?.Stop();
        }, headset.ScanTimeout);

        // The first scan starts at once, and the timer only handles retries. With MockHeadset's
        // ScanTimeout of 10000, that means a rescan every 10 s.
        headset.ScanForPeripherals();
        headsetScanningTimer.Start();
    }

    private async Task StopHeadsetScanningLoop()
    {
        await headset.StopScanForPeripherals();
        headsetScanningTimer?.Stop();
    }

    /// <summary>
    /// This is an async void event handler, so ConnectHeadsetInternal observes its result only
    /// through headsetScanningCompletion. Scanning stops first so that a retry tick cannot rescan
    /// during Connect.
    /// </summary>
    private async void Headset_ConnectableDeviceDiscovered(BasePeripheral peripheral)
    {
        await StopHeadsetScanningLoop();

        ConnectionStateChanged?.Invoke(HeadsetConnectionState.Connecting, Lang.ConnectHeadset_ConnectingHeadset);

        // When the connect fails outside DFU mode, scanning simply restarts, so the completion
        // stays pending until a connect succeeds, the headset is in DFU mode, or the attempt is
        // cancelled.
        bool connected = await headset.Connect(peripheral);
        if (connected)
        {
            headsetScanningCompletion.TrySetResult(true);
        }
        else
        {
            if (headset.IsInDfuMode)
            {
                // We are in DFU mode because the device detected a critical bug or security issue and requested a forced update,
                // signaling we have not been able to access the device.
                // Such circumstance may occur due to an app bug that bricked the device down and/or incompatibilities between
                // the incoming FW update and BL versions.
                // It's a kind of exceptional situation otherwise it means the BLE connectivity is dropped somehow.
                headsetScanningCompletion.TrySetResult(false);
                // Not awaited. The attempt has already been resolved as false, so the caller
                // returns while the recovery firmware is being fetched.
                AttemptRecoverHeadset();
            }
            else
            {
                ConnectionStateChanged?.Invoke(HeadsetConnectionState.Scanning, Lang.ConnectHeadset_ScanningHeadset);
                StartHeadsetScanningLoop();
            }
        }
    }

    private async void AttemptRecoverHeadset()
    {
        try
        {
            // Only ApiClientException is handled here; other exception types are not caught by
            // this method.
            GetRecoveryFirmwareResponseModel recoveryFirmwareResponse = await App.AppManager.MainApiClient.GetRecoveryFirmware();
            App.AppManager.TrackingManager.TrackHeadsetFirmwareRecoveryStarted(recoveryFirmwareResponse.FirmwareUpdate.Version ?? "");
            await subPageContainer.PresentSubPage(new FirmwareUpdateSubPage(recoveryFirmwareResponse.FirmwareUpdate), SubPageTransition.SlideHorizontal);
        }
        catch (ApiClientException ex)
        {
            IsUnexpectedError = true;
            await Alert.ShowFromException(ex);
        }
    }

    /// <summary>
    /// Public callers raise Done at the end of an attempt. On a failed ConnectHeadset, Done is
    /// raised twice: once inside ConnectHeadsetInternal and once by the caller.
    /// </summary>
    public enum HeadsetConnectionState
    {
        Scanning,
        ScanningError,
        ScanningTimeoutNoDevice,
        Connecting,
        Initializing,
        Done
    }

    public delegate void ConnectionStateChangedEventHandler(HeadsetConnectionState newState, string message);

    public event ConnectionStateChangedEventHandler ConnectionStateChanged;

    private async Task<bool> InitStimulation()
    {
        try
        {
            // A missing app instance is sent as empty platform, id and version strings, and a
            // missing session is sent as not in clinic.
            var searchResult = await App.AppManager.MainApiClient.InitStimulation(
                headset.DeviceSerialNumber,
                headset.DeviceFirmwareRevision,
                TimeZoneInfo.Local.Id,
                App.AppManager.AppInstance?.Platform ?? "",
                App.AppManager.AppInstance?.AppId ?? "",
                App.AppManager.AppInstance?.AppVersion ?? "",
                headset.Model.ModelName,
                stimulationSession?.IsInClinicSession ?? false
            );


            // The mode "none" means stimulation is disabled for this user. An alert is shown, and
            // no mode is written to the headset.
            if (searchResult.StimulationParameters?.Mode == "none")
            {
                IsUnexpectedError = true;
                await Alert.ShowAsyncSafe(Lang.CantStimulate_UserDisabled, Lang.Toolbar_CantStimulateScheduledStimulation_Title, Lang.Alert_ok);
                return false;
            }


            // If the parameters are missing or convert to null, the headset is put in Active mode.
            await headset.SetStimulationMode(searchResult.StimulationParameters?.GetHeadsetStimulationMode() ?? HeadsetStimulationModes.Active);

            if (stimulationSession != null)
            {
                // The comparison with == true turns a missing value into false.
                stimulationSession.ShouldAskPainRating = searchResult.StimulationParameters?.ShouldAskForPainRating == true;
            }

            if (searchResult.FirmwareUpdate != null)
            {
                // The firmware page is awaited before the license flag is read. The method still
                // returns true afterwards.
                await subPageContainer.PresentSubPage(new FirmwareUpdateSubPage(searchResult.FirmwareUpdate), SubPageTransition.SlideHorizontal);
                WasFirmwareUpdatePageShown = true;
            }

            if (searchResult.License != null)
            {
                WasLicenseActivatedNow = searchResult.License.ActivatedNow;
            }

            return true;
        }
        catch (ApiClientException ex)
        {
            // License blocks show their own sub-page, so IsUnexpectedError stays false and no
            // generic alert is shown.
            if (await AttemptHandleLicenseErrors(ex))
            {
                return false;
            }

            IsUnexpectedError = true;
            await Alert.ShowFromException(ex);
            return false;
        }
    }

    /// <summary>
    /// Returns true only for a StimulationBlockedException whose BlockType is "no-license" or
    /// "license-expired". Any other block type falls through to the generic alert in
    /// InitStimulation.
    /// </summary>
    private async Task<bool> AttemptHandleLicenseErrors(ApiClientException ex)
    {
        if (ex is StimulationBlockedException stimulationBlockedException)
        {
            if (stimulationBlockedException.ErrorMeta?.BlockType == "no-license")
            {
                await ActivateHeadsetSubPage.ShowIfNotAlreadyShown(subPageContainer);
                return true;
            }

            if (stimulationBlockedException.ErrorMeta?.BlockType == "license-expired")
            {
                string? fixUrl = stimulationBlockedException.ErrorMeta?.FixUrl;
                // When a fix URL is present it is passed to the paused page; otherwise the expired
                // page is shown.
                if (fixUrl.HasValue())
                {
                    await subPageContainer.PresentSubPage(new SubscriptionPausedSubPage(fixUrl), SubPageTransition.SlideHorizontal);
                }
                else
                {
                    await subPageContainer.PresentSubPage(new SubscriptionExpiredSubPage(), SubPageTransition.SlideHorizontal);
                }

                return true;
            }
        }

        return false;
    }
}
