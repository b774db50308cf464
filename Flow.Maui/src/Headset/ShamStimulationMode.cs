using System;
using System.Threading.Tasks;

namespace Flow.Maui.Headset
{
    /// <summary>
    /// Sham stimulation: the headset ramps up to the target current as usual, so the user feels the
    /// tingle, then goes straight back to zero current for the hold. Thirty seconds before the end
    /// it ramps up again, so the closing ramp-down feels like a real one. While holding, the user is
    /// shown the target current instead of the measured one.
    /// </summary>
    public class ShamStimulationMode : ISpecialStimulationMode
    {
        const int END_SEQUENCE_RAMP_UP_TIME = 30; // the session starts the end sequence with 30 s left

        readonly BaseHeadset headset;
        bool isHolding = false;

        public ShamStimulationMode(BaseHeadset headset)
        {
            this.headset = headset;
        }

        public async Task WriteDefaultSettings()
        {
            float targetCurrent = headset.GetTargetCurrent();
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
            await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, targetCurrent / headset.GetRampUpTime());
            await headset.WriteSetting(HeadsetSetting.CurrentRampDownRate, targetCurrent / BaseHeadset.RAMP_DOWN_TIME);
            await headset.WriteSetting(HeadsetSetting.CurrentQuickRampDown, targetCurrent / BaseHeadset.QUICK_RAMP_DOWN_TIME);
        }

        public async Task OnRampUp()
        {
            // A previous hold left the target at zero.
            float targetCurrent = headset.GetTargetCurrent();
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
            await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, targetCurrent / headset.GetRampUpTime());
        }

        public async Task OnCurrentHold()
        {
            // A tingle ramps down by itself once it reaches the target.
            if (headset.IsTingling)
                return;

            isHolding = true;
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, 0);
        }

        public void OnMeasuredCurrent(short measuredCurrent)
        {
            // The reported current depends only on the phase, not on the measured value.
        }

        public short GetCurrentToReport(short measuredCurrent)
        {
            return isHolding ? (short)Math.Round(headset.GetTargetCurrent() * 1000000.0) : measuredCurrent;
        }

        public async Task StartEndSequence()
        {
            if (!isHolding)
                return;

            float targetCurrent = headset.GetTargetCurrent();
            await headset.WriteSetting(HeadsetSetting.CurrentRampUpRate, targetCurrent / END_SEQUENCE_RAMP_UP_TIME);
            await headset.WriteSetting(HeadsetSetting.TargetCurrent, targetCurrent);
        }

        public Task OnRampDown()
        {
            isHolding = false;
            return Task.CompletedTask;
        }

        public void OnStimulationStopped()
        {
            isHolding = false;
        }
    }
}
