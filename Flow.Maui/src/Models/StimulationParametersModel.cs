/*
 * Holds the stimulation settings sent from JSON (mode string, order number and whether to ask for
 * a pain rating). It maps the mode string onto the headset's stimulation mode enum before
 * stimulating.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class StimulationParametersModel
    {
        [JsonProperty("mode")]
        public string? Mode { get; set; }
        [JsonProperty("order_num")]
        public int? StimulationOrderNumber { get; set; }
        [JsonProperty("ask_for_pain_rating")]
        public bool? ShouldAskForPainRating { get; set; }

        /// <summary>
        /// Maps Mode onto HeadsetStimulationModes. "none" throws because the user should not
        /// stimulate, so callers must handle the exception. Any unmatched string, including a null
        /// Mode, falls to the default and yields Active. For example, Mode "sham" gives Sham and
        /// Mode null gives Active.
        /// </summary>
        public Flow.Maui.Headset.HeadsetStimulationModes GetHeadsetStimulationMode()
        {
            switch (Mode)
            {
                case "low-active":
                    return Flow.Maui.Headset.HeadsetStimulationModes.LowActive;
                case "zero":
                    return Flow.Maui.Headset.HeadsetStimulationModes.Zero;
                case "sham":
                    return Flow.Maui.Headset.HeadsetStimulationModes.Sham;
                case "none":
                    throw new Exception("User should not stimulate (StimulationMode is NONE)");
                default:
                    return Flow.Maui.Headset.HeadsetStimulationModes.Active;
            }
        }
    }
}
