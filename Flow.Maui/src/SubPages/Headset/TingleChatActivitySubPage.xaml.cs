/*
 * Runs a headset check page where the user holds a button to feel a short stimulation, then either
 * ends the check or starts the prepared stimulation session. Each time the page appears, it picks
 * its description and start-button text from OnlyTingle and from whether the session has already
 * run, then enables the buttons from the headset's ramp-up permission. Pressing the tingle button
 * ramps current up, and releasing it ramps current down. Status changes from the base class
 * refresh the buttons, animate the ramp, move between waiting states, and on fault dismiss the
 * page and report the error.
 */
using System.Threading.Tasks;
using Flow.Maui.Models;
using Flow.Maui.Views;
using Flow.Maui.Localization;
using Flow.Maui.Views.Animation;
using Microsoft.AppCenter.Crashes;
using Flow.Maui.Headset;

namespace Flow.Maui.SubPages.Headset;

public partial class TingleChatActivitySubPage : HeadsetChatActivitySubPage
{
    public TingleChatActivitySubPage()
    {
        InitializeComponent();
        ShowToolbarStimulationButton = false;
        ShowToolbarBackButton = true;
        AllowNativeBackButton = true;
        ToolbarDividerColor = Colors.White;
        TingleButton.NormalBackgroundColor = (Color) Application.Current.Resources["FlowYellowLightColor"];
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        // Labels are rebuilt on every appearance so the text reflects session progress made while
        // the page was hidden.
        InitLabels();
    }

    private void InitLabels()
    {
        if(OnlyTingle)
        {
            // in case of only tingle...

            // set description text
            DescriptionLabel.Text = Lang.StartStimulation_OnlyTingle_Description_text;

            // set start button text
            StartButton.Text = Lang.StartStimulation_OnlyTingle_StartStimulationButton_title;
        }
        else
        {
            // in case of stimulation...

            // check if a stimulation session has been created AND has already begun
            if (StimulationSession?.SecondsElapsed > 0)
            {
                // set description text
                int minutesLeft = (int)(StimulationSession.SecondsLeft / 60);
                // A null session makes the `?.` comparison false, so it falls to the fresh-start
                // branch. Minutes are truncated: with 150 seconds left, 150 / 60 gives 2.
                ContinueStimulationDescriptionLabel1.Text = string.Format(Lang.ContinueStimulation_Description_text1, minutesLeft);
                ContinueStimulationDescriptionLabel2.Text = Lang.ContinueStimulation_Description_text2;
                DescriptionLabel.IsVisible = false;
                ContinueStimulationDescriptionLabel1.IsVisible = true;
                ContinueStimulationDescriptionLabel2.IsVisible = true;

                // set start button text
                StartButton.Text = Lang.StartStimulation_StartStimulationButton_title;
            }
            else
            {
                // set description text
                DescriptionLabel.Text = Lang.StartStimulation_Description_text;

                // set start button text
                StartButton.Text = Lang.StartStimulation_StartStimulationButton_title;
            }
        }

        // Runs after every branch, so button enablement always follows the current headset state
        // rather than the chosen texts.
        UpdateStartAndTingleButtonState();
    }

    private async void StartButton_Clicked(object sender, EventArgs e)
    {
        // A reply is sent only when a caller is waiting. A connected headset reports its serial
        // number and battery level; otherwise the last error is sent as its integer value.
        if (RespondCallback != null)
        {
            ConnectHeadsetResponseValueModel responseValue = new ConnectHeadsetResponseValueModel();
            if (Headset.IsConnected)
            {
                responseValue.Connected = true;
                responseValue.DeviceId = Headset.DeviceSerialNumber;
                responseValue.BatteryLevel = Headset.BatteryLevel;
            }
            else
            {
                responseValue.Connected = false;
                responseValue.ErrorCode = (int) Headset.LastError;
            }
            Respond(responseValue);
        }

        if (OnlyTingle)
        {
            // dismiss the prepare headset sequence and the tingle activity subpage after the test has been started
            if (ParentContainer != null)
            {
                // Both page types are dismissed together so the user also leaves the preceding
                // prepare sequence, not just this page.
                await ParentContainer.DismissPageTypes(new Type[] { typeof(PrepareHeadsetSequenceSubPage), typeof(TingleChatActivitySubPage) }, SubPageTransition.SlideHorizontal);
            }
            else
            {
                // A missing container is logged with the OnlyTingle flag instead of being thrown,
                // and the headset is still disconnected afterwards.
                Crashes.TrackError(new NullReferenceException("ParentContainer was null"), new Dictionary<string, string>
                {
                    [nameof(OnlyTingle)] = OnlyTingle.ToString(),
                });
            }

            Headset.Disconnect();
        }
        else
        {
            // Only NoUserDetectedException is caught here. It is reported to the caller as
            // UnknownError rather than as the headset's own error code.
            try
            {
                if (StimulationSession != null)
                {
                    await StimulationSession.Start();
                }
            }
            catch (NoUserDetectedException ex)
            {
                Crashes.TrackError(ex);
                await RespondWithHeadsetError(HeadsetErrorCode.UnknownError);
            }
        }
    }

    private async Task StartTingle()
    {
        // When ramp-up is not allowed, a press does nothing at all.
        if(Headset.IsRampUpAllowed())
        {
            try
            {
                await Headset.RampUp(true);
            }
            catch (NoUserDetectedException ex)
            {
                Crashes.TrackError(ex);
                await RespondWithHeadsetError(HeadsetErrorCode.UnknownError);
            }
        }
    }

    private async Task StopTingle()
    {
        // The button is disabled first so it cannot be pressed again during the 200 ms pause and
        // the ramp-down. It is enabled again only when UpdateStartAndTingleButtonState runs on a
        // later status change.
        TingleButton.IsEnabled = false;
        await Task.Delay(200);
        await Headset.RampDown();
    }

    private async void TingleButton_Pressed(object sender, EventArgs e)
    {
        await StartTingle();
    }

    private async void TingleButton_Released(object sender, EventArgs e)
    {
        await StopTingle();
    }

    private void UpdateStartAndTingleButtonState()
    {
        StartButton.IsEnabled = Headset.IsRampUpAllowed();
        // While the headset is tingling in RampUp, ramp-up is typically no longer allowed. This
        // second condition keeps the button enabled so its release can still trigger StopTingle.
        TingleButton.IsEnabled = Headset.IsRampUpAllowed() || (Headset.IsTingling && Headset.StimulationStatus == HeadsetStimulationStatus.RampUp);
    }

    protected override async void OnStimulationStatusChanged(HeadsetStimulationStatus status)
    {
        // The buttons are refreshed before any awaited work, so their state matches the new status
        // even while an animation is still running.
        UpdateStartAndTingleButtonState();

        switch(status)
        {
            case HeadsetStimulationStatus.Idle:
                await EnterWaitForElectrodes();
                break;

            case HeadsetStimulationStatus.RampUp:
                // The animation starts from the remaining ramp time and the measured current
                // ratio, so it can join a ramp that is already under way.
                await CurrentRampAnimation.StartAnimation(true, Headset.GetRampTimeLeft(), (float)Headset.GetMeasuredCurrentRatio());
                break;

            case HeadsetStimulationStatus.RampDown:
                await CurrentRampAnimation.StartAnimation(false, Headset.GetRampTimeLeft(), (float)Headset.GetMeasuredCurrentRatio());
                break;

            case HeadsetStimulationStatus.ElectrodesDetected:
                await EnterWaitForUser();
                break;

            case HeadsetStimulationStatus.CurrentHold:
                // stop tingling as soon as current hold state is reached
                if (Headset.IsTingling)
                {
                    // This ends a held tingle on its own once the current reaches hold, even if
                    // the user is still pressing.
                    await StopTingle();
                }
                break;

            case HeadsetStimulationStatus.Fault:
            case HeadsetStimulationStatus.Unknown:
                // Without a container, nothing is dismissed and no error reply is sent.
                if (ParentContainer == null)
                {
                    break;
                }

                // dismiss the prepare headset sequence and the tingle activity subpage after the test has been aborted
                await ParentContainer.DismissPageTypes(new Type[] { typeof(PrepareHeadsetSequenceSubPage), typeof(TingleChatActivitySubPage) }, SubPageTransition.None);
                // The error reply is sent only after the pages have been dismissed.
                await RespondWithHeadsetError(Headset.LastError);
                break;
        }
    }
}
