/*
 * Shows the paused state of a stimulation session and leads the user either back into it or out of
 * it. While the page is visible it listens to the headset's stimulation status: Idle makes the
 * headset wait for electrodes, and ElectrodesDetected makes it wait for the user. Each status
 * event, the constructor and appearing all end in UpdateGuiState, which sets the labels and the
 * resume button from the connection and the status. The resume button either runs a modal
 * reconnection flow or restarts the session, and the end button aborts the session after a
 * confirmation.
 */
using Flow.Maui.Headset;
using Flow.Maui.Localization;
using Flow.Maui.Managers;
using Flow.Maui.Pages;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Stimulation;

public partial class PausedStimulationSubPage : ChatActivitySubPages.BaseChatActivitySubPage
{
    private readonly BaseHeadset headset;
    private StimulationSessionController StimulationSession { get; }
    /// <summary>
    /// The field initializer reads App.AppManager before the constructor body runs.
    /// </summary>
    private SegmentManager trackingManager = App.AppManager.TrackingManager;

    public PausedStimulationSubPage(StimulationSessionController stimulationSession)
    {
        InitializeComponent();

        Title = Lang.PausedStimulationSubPage_Title;
        AllowNativeBackButton = false;
        ShowToolbarBackButton = false;
        ShowToolbarStimulationButton = false;

        StimulationSession = stimulationSession;
        headset = App.AppManager.Headset;

        // The pausing source is recorded once for each page instance, not on every appearance.
        trackingManager.TrackPausedStimulationSource(StimulationSession.StimulationPausingSource);

        UpdateGuiState();
    }

    public override async void OnAppearing()
    {
        base.OnAppearing();

        // OnDisappearing removes this handler, so the page does not react to status changes while
        // hidden and each appearance adds only one handler.
        headset.StimulationStatusChanged += OnStimulationStatusChanged;

        if (headset.IsConnected)
        {
            await EnterWaitForElectrodes();
        }

        UpdateGuiState();
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();
        headset.StimulationStatusChanged -= OnStimulationStatusChanged;
    }

    private async void ResumeSessionButton_Clicked(object? sender, EventArgs e)
    {
        // Disabling the button blocks repeated taps while the awaits below run; in this method
        // only UpdateGuiState turns it back on.
        ResumeSessionButton.IsEnabled = false;

        if (headset.IsConnected == false)
        {
            // connect

            if (ParentContainer == null) return;

            // The helper is disposed when the method returns, which is after the connection page
            // has been dismissed.
            using var connectionHelper = new HeadsetConnectionHelper(ParentContainer);

            // show headset connection page
            var connectionPage = new HeadsetConnectionPage();
            // Closing the modal cancels the connection attempt that is still pending.
            connectionPage.Dismissed += async () => {
                await connectionHelper.CancelConnection();
            };
            await Navigation.PushModalAsync(connectionPage);

            // Cancel is offered only while scanning or after a scanning error; every other
            // connection state shows progress without it.
            connectionHelper.ConnectionStateChanged += (HeadsetConnectionHelper.HeadsetConnectionState state, string message) =>
            {
                // track button visibility for the cancel button
                if (state == HeadsetConnectionHelper.HeadsetConnectionState.Scanning ||
                state == HeadsetConnectionHelper.HeadsetConnectionState.ScanningError)
                    connectionPage.ShowProgressWithCancel(message);
                else
                    connectionPage.ShowProgressWithoutCancel(message);
            };

            // Call ConnectHeadset()
            bool isConnected = await connectionHelper.ConnectHeadset();

            // remove headset connection page
            await connectionPage.Dismiss();

            // A successful reconnect puts the headset into the same wait-for-electrodes step that
            // OnAppearing uses.
            if (isConnected)
            {
                await EnterWaitForElectrodes();
            }

            UpdateGuiState();
        }
        else
        {
            // On this path the GUI is not refreshed here, so the button stays disabled unless a
            // later status event updates it.
            await StimulationSession.Start();
        }
    }

    private async void EndSessionButton_Clicked(object? sender, EventArgs e)
    {
        // DisplayAlert returns true for the accept button, which is the End button.
        bool yes = await App.Current.MainPage.DisplayAlert(
            Lang.EndSessionAlert_title,
            Lang.EndSessionAlert_text,
            Lang.EndSessionAlert_EndButton_title,
            Lang.EndSessionAlert_ContinueButton_title
        );

        if (yes)
        {
            await StimulationSession.Abort();
        }
    }



    private void UpdateGuiState()
    {
        // The minutes are truncated, so 150 seconds gives 2.5 and displays 2, and 59 seconds
        // displays 0.
        int minutesLeft = (int)(StimulationSession.SecondsLeft / 60d);
        RemainingTimeLabel.Text = string.Format(Lang.ContinueStimulation_Description_text1, minutesLeft);


        // headset is paused
        if (headset.IsConnected)
        {
            ResumeSessionButton.Text = Lang.StoppedViewController_Resume;
            // Resume is enabled only when the headset allows ramp-up.
            ResumeSessionButton.IsEnabled = headset.IsRampUpAllowed(); 

            if (headset.StimulationStatus == HeadsetStimulationStatus.WaitForElectrodes)
            {
                StatusLabel_1.Text = Lang.StoppedViewController_Stimulation_paused_wait_for_electrodes_1;
                StatusLabel_2.Text = Lang.StoppedViewController_Stimulation_paused_wait_for_electrodes_2;
            }
            else
            {
                StatusLabel_1.Text = Lang.StoppedViewController_paused_stimulation_1;
                StatusLabel_2.Text = Lang.StoppedViewController_paused_stimulation_2;
            }
        }
        // headset is disconnected
        else
        {
            StatusLabel_1.Text = Lang.PausedStimulation_headset_diconnected_Press_reconnect_1;
            StatusLabel_2.Text = Lang.PausedStimulation_headset_diconnected_Press_reconnect_2;
            // While disconnected, the same button becomes a reconnect action and is always
            // enabled.
            ResumeSessionButton.Text = Lang.PausedStimulationChatSubView_Reconnect;
            ResumeSessionButton.IsEnabled = true;
        }
    }

    private async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
    {
        Console.WriteLine(@"PausedStimulationChatActivitySubPage OnStimulationStatusChanged " + status.ToString());

        // Other statuses only refresh the GUI.
        switch (status)
        {
            case HeadsetStimulationStatus.Idle:
                await EnterWaitForElectrodes();
                break;

            case HeadsetStimulationStatus.ElectrodesDetected:
                await EnterWaitForUser();
                break;
        }

        UpdateGuiState();
    }

    /// <summary>
    /// Does nothing when disconnected. It swallows the charger and status exceptions so the caller
    /// still reaches UpdateGuiState, while any other exception propagates.
    /// </summary>
    private async Task EnterWaitForElectrodes()
    {
        if (!headset.IsConnected)
        {
            return;
        }

        try
        {
            await headset.StartWaitingForElectrodes();
        }
        catch (ChargerConnectedException)
        {
        }
        catch (StimulationStatusException)
        {
        }
    }

    /// <summary>
    /// Follows the same guard and exception handling as EnterWaitForElectrodes.
    /// </summary>
    private async Task EnterWaitForUser()
    {
        if (!headset.IsConnected)
        {
            return;
        }

        try
        {
            await headset.StartWaitingForUser();
        }
        catch (ChargerConnectedException)
        {
        }
        catch (StimulationStatusException)
        {
        }
    }
}
