/*
 * Watches the headset's current reports and pauses the app's current stimulation session once it
 * runs more than ACTIVATE_SAFEGUARD_AFTER_SECONDS past its end while the headset is still
 * stimulating and not ramping down, recording the event through the segment manager first.
 */
using Flow.Maui.Headset;
using Flow.Maui.Managers;

namespace Flow.Maui.SessionControllers;

public class StimulationTimeSafeguard
{
    private readonly BaseHeadset headset;
    private readonly SegmentManager trackingManager;
    private const int ACTIVATE_SAFEGUARD_AFTER_SECONDS = 5;

    public StimulationTimeSafeguard(BaseHeadset headset, SegmentManager trackingManager)
    {
        this.headset = headset;
        this.trackingManager = trackingManager;

        headset.CurrentChanged += Headset_CurrentChanged;
    }

    private void Headset_CurrentChanged(short reportedCurrent, short actualCurrent)
    {
        StimulationSessionController? stimSession = App.AppManager.CurrentStimulationSession;
        // SecondsLeft of -6 triggers and -5 does not; with no current session the lifted
        // comparison is false and nothing happens.
        if (headset.IsStimulating && !headset.IsRampingDown && stimSession?.SecondsLeft < -ACTIVATE_SAFEGUARD_AFTER_SECONDS)
        {
            trackingManager.TrackStimulationTimeSafeguardActivated(stimSession?.SecondsLeft ?? 0, headset.GetStimulationDuration());
            stimSession?.PauseStimulation(StimulationSessionPausedSource.Unknown);
        }
    }
}
