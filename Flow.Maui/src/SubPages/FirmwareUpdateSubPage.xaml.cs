/*
 * Runs a headset firmware update from a sub-page. The user can postpone it, or start it. Starting
 * checks the battery, downloads the firmware archive to the cache, switches the headset into DFU
 * mode and hands the file to the returned DFU device. That device's progress, error and done
 * events then drive the view. A timer shows the cancel button a minute into the install, and the
 * page ends in a success or failure view, both of which stop the timer and clear the in-progress
 * flag. Headset errors dismiss the page, and OnRemoved detaches every handler the page attached.
 */
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Views;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.IO;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Flow.Maui.SubPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FirmwareUpdateSubPage : BaseSubPage
{
    private readonly FirmwareUpdateModel firmwareUpdateModel;
    private IDfuDevice? dfuDevice;
    /// <summary>
    /// Captured at construction, so every tracking call reports the revision the headset had before
    /// the update.
    /// </summary>
    private readonly string fromRevision;
    /// <summary>
    /// Set true only once installation has started, and read by OnAppeared so a headset that is
    /// neither connected nor in DFU mode does not dismiss the page mid-update.
    /// </summary>
    private bool isUpdateInProgress = false;
    /// <summary>
    /// Milliseconds, as the Timer interval expects: 60000 is one minute.
    /// </summary>
    private const int CANCEL_BUTTON_TIMEOUT = 60000;
    private Timer? cancelTimer;

    public FirmwareUpdateSubPage(FirmwareUpdateModel firmwareUpdateModel)
    {
        InitializeComponent();

        this.firmwareUpdateModel = firmwareUpdateModel;
        this.fromRevision = App.AppManager.Headset.DeviceFirmwareRevision;

        UseBottomSafeAreaiOS = true;
        ShowToolbarStimulationButton = false;
        ShowToolbarBackButton = false;
        AllowNativeBackButton = false;

        Title = Lang.PrepareHeadset_Title;
        SubheadingLabel.Text = firmwareUpdateModel.Title;
        DescriptionLabel.Text = firmwareUpdateModel.Description;

        // The timer is created here but started only after installation begins. Its Elapsed event
        // is raised off the UI thread.
        cancelTimer = new Timer(CANCEL_BUTTON_TIMEOUT);
        cancelTimer.Elapsed += CancelTimer_Elapsed;

        App.AppManager.Headset.OnError += Headset_OnError;

        if (App.AppManager.Headset.IsInDfuMode)
        {
            LaterButton.IsVisible = false;
        }
    }

    public override async void OnAppeared()
    {
        base.OnAppeared();

        // The page closes only if all three hold: not connected, not in DFU mode, and no update
        // running.
        bool shouldDismiss = !App.AppManager.Headset.IsConnected && !App.AppManager.Headset.IsInDfuMode && !isUpdateInProgress;
        if (shouldDismiss && ParentContainer != null)
        {
            await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        }
    }

    private async void LaterButton_Clicked(object sender, EventArgs e)
    {
        // A headset already in DFU mode is disconnected before leaving that mode, so postponing
        // does not leave it stuck there.
        if (App.AppManager.Headset.IsInDfuMode)
        {
            await App.AppManager.Headset.Disconnect();
            App.AppManager.Headset.ExitDfuMode();
        }

        if (ParentContainer == null) return;

        await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
    }

    private async void UpdateButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (ParentContainer == null) return;

            // The battery check is skipped entirely when the headset is already in DFU mode.
            bool headsetReady = App.AppManager.Headset.IsInDfuMode || !App.AppManager.Headset.IsBatteryLow();
            if (!headsetReady)
            {
                await Alert.ShowAsyncSafe(Lang.FirmwareUpdate_BatteryLow, Lang.App_low_battery, Lang.Alert_close);
                if (ParentContainer != null)
                {
                    await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
                }
                return;
            }

            ProgressLabel.Text = Lang.FirmwareUpdate_PreparingUpdate;
            Spinner.IsVisible = true;

            App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdateStarted(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "");

            LaterButton.IsVisible = false;
            UpdateButton.IsVisible = false;
            // The prepare-headset pages beneath this one are removed without animation once the
            // update is committed.
            await ParentContainer.DismissPageTypes(new Type[] { typeof(Headset.PrepareHeadsetSimpleSubPage), typeof(Headset.PrepareHeadsetSequenceSubPage) }, SubPageTransition.None);

            var firmwareDownloader = new FirmwareDownloader(App.AppManager.MainApiClient.AuthToken ?? "");
            // The download always goes to this same cache path, so each attempt overwrites the
            // previous archive.
            string localFirmwareFilename = Path.Combine(FileSystem.CacheDirectory, "FlowFirmwareUpdate.zip");
            await firmwareDownloader.DownloadFirmware(firmwareUpdateModel, localFirmwareFilename);

            dfuDevice = await App.AppManager.Headset.EnterDfuMode();

            // Handlers are attached before StartInstallation so no progress, error or completion
            // event from the install is missed.
            dfuDevice.Progress += DfuDevice_Progress;
            dfuDevice.Error += DfuDevice_Error;
            dfuDevice.Done += DfuDevice_Done;

            dfuDevice.StartInstallation(localFirmwareFilename);

            ProgressLabel.Text = Lang.FirmwareUpdate_PerformingUpdate;
            Spinner.IsVisible = false;
            ProgressBar.IsVisible = true;

            // The flag is set last, so a failure in any earlier step leaves it false.
            cancelTimer.Start();
            isUpdateInProgress = true;
        }
        catch (Exception ex)
        {
            // A failure in the download, the DFU switch or the install start lands here and ends
            // on the failure view.
            TrackFirmwareUpdateFailed(ex.Message);
            Spinner.IsVisible = false;
            await Alert.ShowFromException(ex);
            ShowFailureView();
        }
    }

    private void CancelButton_Clicked(object sender, EventArgs e)
    {
        CancelButton.IsActivityIndicatorVisible = true;
        // If no DFU device exists yet, nothing is aborted but the failure is still tracked. The
        // abort's result arrives later through the Error or Done handlers.
        dfuDevice?.AbortInstallation();
        TrackFirmwareUpdateFailed("Abort button pressed");
    }

    private async void ContinueButton_Clicked(object sender, EventArgs e)
    {
        if (ParentContainer == null) return;

        await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        App.AppManager.NotifyStimulationButtonClicked();
    }

    private async void TryAgainButton_Clicked(object sender, EventArgs e)
    {
        if (ParentContainer == null) return;

        // Kept in a local so the same container both dismisses this page and presents its
        // replacement.
        var container = ParentContainer;
        await container.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
        // The fresh page re-reads the firmware revision and starts with a new timer and cleared
        // state.
        await container.PresentSubPage(new FirmwareUpdateSubPage(firmwareUpdateModel), SubPageTransition.SlideHorizontal);
    }

    private void DfuDevice_Progress(double progress)
    {
        ProgressBar.Progress = progress;
    }

    private async void DfuDevice_Error(long errorCode, string message)
    {
        string errorMessage = $"Firmware update failed with error code: {errorCode} and message: {message}";
        TrackFirmwareUpdateFailed(errorMessage);

        // The failure view is shown only after the alert's await completes.
        await Alert.UnexpectedError();
        ShowFailureView();
    }

    private void DfuDevice_Done(bool success)
    {
        if (success)
        {
            App.AppManager.Headset.ExitDfuMode();

            App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdated(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "");
            // The returned task is discarded rather than awaited, so the success view does not
            // wait for the event to be stored.
            _ = App.AppManager.StimulationEventsManager.StoreFirmwareUpdatedEvent(fromRevision, firmwareUpdateModel.Version ?? "");

            ShowSuccessView();
        }
        else
        {
            // An unsuccessful completion shows the failure view without tracking a failure, unlike
            // the error and abort paths.
            ShowFailureView();
        }
    }

    private void CancelTimer_Elapsed(object sender, EventArgs e)
    {
        // This dispatch is not timing critical, begin invoke ok.
        Device.BeginInvokeOnMainThread(() =>
        {
            // Stopped at the first tick; otherwise the auto-resetting timer would keep firing
            // every minute.
            cancelTimer.Stop();
            CancelButton.IsVisible = true;
        });
    }

    private void ShowFailureView()
    {
        // Both end views stop the timer, so the cancel button cannot appear after the outcome is
        // known.
        cancelTimer.Stop();
        isUpdateInProgress = false;

        StartView.IsVisible = false;
        SuccessView.IsVisible = false;
        FailureView.IsVisible = true;
    }

    private void ShowSuccessView()
    {
        cancelTimer.Stop();
        isUpdateInProgress = false;

        StartView.IsVisible = false;
        SuccessView.IsVisible = true;
        FailureView.IsVisible = false;
    }

    public override void OnRemoved()
    {
        base.OnRemoved();

        // Detaching these handlers keeps a removed page from reacting to later headset or DFU
        // events.
        App.AppManager.Headset.OnError -= Headset_OnError;
        if (dfuDevice is not null)
        {
            dfuDevice.Progress -= DfuDevice_Progress;
            dfuDevice.Error -= DfuDevice_Error;
            dfuDevice.Done -= DfuDevice_Done;
        }
    }

    private async void Headset_OnError(HeadsetErrorCode error, string message)
    {
        if (ParentContainer == null) return;

        await ParentContainer.DismissCurrentSubPage(SubPageTransition.SlideHorizontal);
    }

    private void TrackFirmwareUpdateFailed(string errorMessage)
    {
        // Shared by the exception, DFU error and abort paths. A null target version is reported as
        // an empty string.
        App.AppManager.TrackingManager.TrackHeadsetFirmwareUpdateFailed(App.AppManager.Headset.DeviceSerialNumber, fromRevision, firmwareUpdateModel.Version ?? "", errorMessage);
    }
}
