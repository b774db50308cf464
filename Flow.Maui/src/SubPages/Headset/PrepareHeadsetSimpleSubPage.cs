/*
 * Walks the user through a headset setup checklist (turn on, attach pads, put on, camera mirror)
 * and enables the start button only in the last step, which is reached when the headset reports a
 * detected user. On appearing it initializes the adapter, shows the remaining time and asks for
 * permissions. After appearing it creates a connection helper, waits for the transition, then
 * works out the current step from the headset state. DetectCurrentStep maps connection and
 * stimulation status to a step, and GotoStep redraws the checklist and video and starts that
 * step's action. Status changes and connection events re-run this mapping, and removal cancels and
 * disposes the helper.
 */
using System.Diagnostics.CodeAnalysis;
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Services;
using Flow.Maui.Views;
using Microsoft.AppCenter.Crashes;
using Application = Microsoft.Maui.Controls.Application;

namespace Flow.Maui.SubPages.Headset;

public partial class PrepareHeadsetSimpleSubPage : HeadsetChatActivitySubPage
{
    /// <summary>
    /// Member order matters: GotoStep uses &gt; to show checkmarks for passed steps, so the steps
    /// must stay in the order the user goes through them. Error sits below TurnOnHeadset, so no
    /// checkmark shows in Error.
    /// </summary>
    enum Steps
    {
        None,
        Error,
        TurnOnHeadset,
        AttachPads,
        PutOnHeadset,
        CameraAsMirror,
    }

    /// <summary>
    /// Created on the first OnAppeared that has a ParentContainer; while null, ConnectHeadset does
    /// nothing.
    /// </summary>
    private HeadsetConnectionHelper? connectionHelper;
    private Steps currentStep = Steps.None;
    /// <summary>
    /// Blocks overlapping attempts, since ConnectHeadset is started both from OnAppeared and from
    /// GotoStep(TurnOnHeadset).
    /// </summary>
    private bool isConnecting;
    /// <summary>
    /// Result of the last ConnectAndInitHeadset; while false, DetectCurrentStep stays on
    /// TurnOnHeadset even if the headset is connected.
    /// </summary>
    private bool isStimulationAllowed;
    /// <summary>
    /// Lets a connection that finishes after removal skip driving steps on this page.
    /// </summary>
    private bool isPageRemoved;
    
    public PrepareHeadsetSimpleSubPage()
    {
        InitializeComponent();
    
        UseBottomSafeAreaiOS = true;
        ShowToolbarStimulationButton = false;
        ShowToolbarBackButton = true;
        AllowNativeBackButton = true;
        Title = Lang.PrepareHeadset_Title;
        StartButton.IsEnabled = false;
    }

    public override async void OnAppearing()
    {
        base.OnAppearing();
    
        Headset.InitAdapter();
        HandleRemainingTimeToday();
        await  HandleAndroidLocationPermissions();
        await HandleStimulationNotificationPermissions();
    }
    
    public override async void OnAppeared()
    {
        base.OnAppeared();

        // Makes the video area square; set here because the container width is known only after
        // layout.
        VideoView.HeightRequest = WhiteContainer.Width;
        if (connectionHelper is null && ParentContainer is not null)
        {
            connectionHelper = new HeadsetConnectionHelper(ParentContainer);
            connectionHelper.ConnectionStateChanged += ConnectionHelper_ConnectionStateChanged;
        }

        await WaitForTransitionIn();
        await DetectCurrentStep();
        // If the step was already TurnOnHeadset, GotoStep returned early without connecting, so
        // this call covers that case; isConnecting stops a second attempt when GotoStep did start
        // one.
        if (currentStep == Steps.TurnOnHeadset)
        {
            ConnectHeadset();
        }
    }
    
    public override async void OnRemoved()
    {
        // Reset to None so any later GotoStep applies, since GotoStep skips a step equal to the
        // current one.
        currentStep = Steps.None;
        isPageRemoved = true;
        VideoView.OnRemoved();
        
        if (connectionHelper is not null)
        {
            await connectionHelper.CancelConnection();
            connectionHelper.Dispose();
        }
        isStimulationAllowed = false;
    }
    
    private void HandleRemainingTimeToday()
    {
        if (StimulationSession?.SecondsElapsed > 0)
        {
            // Integer minutes, truncated: 150 seconds left shows 2.
            var totalMinutes = (int)(StimulationSession.SecondsLeft / 60);
            RemainingTimeLabel.Text = string.Format(Lang.PrepareHeadsetSimple_RemainingTime, totalMinutes);
        }
		else
        {
            RemainingTimeLabel.Text = " ";
        }
    }

    private async Task ConnectHeadset()
    {
        if (isConnecting == false && connectionHelper is not null && !isPageRemoved)
        {
            isConnecting = true;
            isStimulationAllowed = await connectionHelper.ConnectAndInitHeadset();
            isConnecting = false;

            // An unexpected error closes the page instead of showing a step.
            if (connectionHelper.IsUnexpectedError)
            {
                await Dismiss();
            }
            else if (!isPageRemoved)
            {
                await DetectCurrentStep();
            }
        }
    }

    private async void ConnectionHelper_ConnectionStateChanged(HeadsetConnectionHelper.HeadsetConnectionState state, string? message)
    {
        if (state == HeadsetConnectionHelper.HeadsetConnectionState.ScanningError)
        {
            VideoView.ErrorMessage = message;
            await GotoStep(Steps.Error);
        }
        else
        {
            VideoView.ProgressText = message;
        }

        // Any non-error state arriving while in Error returns to TurnOnHeadset, and GotoStep then
        // starts connecting again.
        if (state != HeadsetConnectionHelper.HeadsetConnectionState.ScanningError && currentStep == Steps.Error)
        {
            await GotoStep(Steps.TurnOnHeadset);
        }
    }
    
    protected override async void OnHeadsetDisconnected()
    {
        base.OnHeadsetDisconnected();
        if (connectionHelper is not null) await connectionHelper.CancelConnection();
    }

    private async Task StartWaitingForElectrodes()
    {
        if (Headset.IsConnected)
        {
            await EnterWaitForElectrodes();
        }
    }
    
    private async Task DetectCurrentStep()
    {
        // DFU mode takes priority: recovery is started and the step is left as it is.
        if (Headset.IsInDfuMode)
        {
            AttemptRecoverHeadset();
        }
        else if (!Headset.IsConnected || !isStimulationAllowed)
        {
            await GotoStep(Steps.TurnOnHeadset);
        }
        else switch (Headset.StimulationStatus)
        {
            case HeadsetStimulationStatus.Idle:
            case HeadsetStimulationStatus.WaitForElectrodes:
                await GotoStep(Steps.AttachPads);
                break;

            case HeadsetStimulationStatus.WaitForUser:
            case HeadsetStimulationStatus.ElectrodesDetected:
                await GotoStep(Steps.PutOnHeadset);
                break;

            case HeadsetStimulationStatus.UserDetected:
                await GotoStep(Steps.CameraAsMirror);
                break;

            // Fault closes the page; statuses not listed here leave the step unchanged.
            case HeadsetStimulationStatus.Fault:
                await Dismiss();
                break;
        }
    }
    
    private async Task GotoStep(Steps step)
    {
        if (currentStep == step)
        {
            return;
        }
        
        currentStep = step;
        // Disabled on every change; only CameraAsMirror enables it again.
        StartButton.IsEnabled = false;
        
        TurnOnHeadsetCheckMark.IsVisible = currentStep > Steps.TurnOnHeadset;
        AttachPadsCheckMark.IsVisible = currentStep > Steps.AttachPads;
        PutOnHeadsetCheckMark.IsVisible = currentStep > Steps.PutOnHeadset;

        TurnOnHeadsetPointer.IsVisible = currentStep == Steps.TurnOnHeadset;
        AttachPadsPointer.IsVisible = currentStep == Steps.AttachPads;
        PutOnHeadsetPointer.IsVisible = currentStep == Steps.PutOnHeadset;
        
        var regularStyle = Application.Current?.Resources["TextLabelBlack"] as Style;
        var boldStyle = Application.Current?.Resources["TextLabelBlackBold"] as Style;
        TurnOnHeadsetLabel.Style = currentStep == Steps.TurnOnHeadset ? boldStyle : regularStyle;
        AttachPadsLabel.Style = currentStep == Steps.AttachPads ? boldStyle : regularStyle;
        PutOnHeadsetLabel.Style = currentStep == Steps.PutOnHeadset ? boldStyle : regularStyle;

        switch (currentStep)
        {
            case Steps.TurnOnHeadset:
                await VideoView.ShowVideo(VideoView.TurnOnHeadsetVideo);
                // Not awaited, so GotoStep returns at once; when the connection ends,
                // ConnectHeadset calls DetectCurrentStep itself to move on.
                _ = ConnectHeadset();
                break;
            case Steps.AttachPads:
                await VideoView.ShowVideo(VideoView.AttachPadsVideo);
                await StartWaitingForElectrodes();
                break;
            case Steps.PutOnHeadset:
                await VideoView.ShowVideo(VideoView.PutOnHeadsetVideo);
                await EnterWaitForUser();
                break;
            case Steps.CameraAsMirror:
                StartButton.IsEnabled = true;
                await VideoView.ShowCameraMirror();
                break;
            case Steps.Error:
                await VideoView.ShowErrorMessage();
                break;
        }
    }
    
    protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
    {
        await DetectCurrentStep();
    }

    private async void GuideMeLabel_Tapped(object? sender, EventArgs e)
    {
        if (ParentContainer is null) return;

        // Cancellation is not awaited, so the sequence page is presented while it runs; this page
        // is removed only after that presentation completes.
        connectionHelper?.CancelConnection();
        await ParentContainer.PresentSubPage(new PrepareHeadsetSequenceSubPage
        {
            StimulationSession = this.StimulationSession
        });
        ParentContainer?.RemoveSubPage(this);
    }

    private async void StartButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            if (StimulationSession != null)
            {
                await StimulationSession.Start();
            }
        }
        catch (NoUserDetectedException ex)
        {
            // Only NoUserDetectedException is caught; it is reported through App Center and the
            // page stays as it is.
            Crashes.TrackError(ex);
        }
    }
}
