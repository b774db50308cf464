/*
 * Summarises one week of a user's stimulation profile: its start and end times and how many
 * sessions were completed or missed. Each stored time has a local-time counterpart for display.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class ProfileStimulationWeekModel
    {
        [JsonProperty("week_start_datetime")]
        public DateTimeOffset? WeekStartDate { get; set; }
        /// <summary>
        /// The null-conditional keeps a missing week start as null instead of throwing, and the
        /// conversion runs again on each read.
        /// </summary>
        public DateTimeOffset? LocalWeekStartDate
        {
            get
            {
                return WeekStartDate?.ToLocalTime();
            }
        }
        [JsonProperty("week_end_datetime")]
        public DateTimeOffset? WeekEndDate { get; set; }
        public DateTimeOffset? LocalWeekEndDate
        {
            get
            {
                return WeekEndDate?.ToLocalTime();
            }
        }
        [JsonProperty("sessions_completed")]
        public int SessionsCompleted { get; set; }
        [JsonProperty("sessions_missed")]
        public int SessionsMissed { get; set; }
    }
}
