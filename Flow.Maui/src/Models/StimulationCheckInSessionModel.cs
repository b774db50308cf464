/*
 * Groups the check-in data for a stimulation into a during-session part and a post-session part.
 * Each part may be null and wraps a TreatmentSessionModel. The post part also carries a minimum
 * stimulation duration.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class StimulationCheckInSessionsModel
    {
        [JsonProperty("during")]
        public DuringStimulationCheckInSessionModel? During { get; set; }
        [JsonProperty("post")]
        public PostStimulationCheckInSessionModel? Post { get; set; }
    }

    public class DuringStimulationCheckInSessionModel
    {
        [JsonProperty("session")]
        public TreatmentSessionModel? TreatmentSession { get; set; }
    }

    public class PostStimulationCheckInSessionModel
    {
        [JsonProperty("session")]
        public TreatmentSessionModel? TreatmentSession { get; set; }
        /// <summary>
        /// Defaults to zero when the JSON omits the key.
        /// </summary>
        [JsonProperty("min_stimulation_duration")]
        public int MinStimulationDuration { get; set; }
    }
}
