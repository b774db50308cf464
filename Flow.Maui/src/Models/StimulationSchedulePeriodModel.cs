/*
 * Models a stimulation schedule period read from JSON: weekly limits for intensive and maintenance
 * sessions, how many weeks are intensive, and the list of weeks. Each week holds its start and end
 * times with local-time views, its index and the status strings of its sessions.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class StimulationSchedulePeriodModel
    {
        [JsonProperty("max_num_intensive_per_week")]
        public int MaxNumIntensivePerWeek { get; set; }
        [JsonProperty("max_num_maintenance_per_week")]
        public int MaxNumMaintenancePerWeek { get; set; }
        [JsonProperty("num_intensive_weeks")]
        public int NumIntensiveWeeks { get; set; }
        /// <summary>
        /// Starts as an empty list, so code can iterate Weeks without a null check when the JSON
        /// has no weeks key.
        /// </summary>
        [JsonProperty("weeks")]
        public IList<StimulationScheduleWeekModel> Weeks { get; set; } = new List<StimulationScheduleWeekModel>();
    }

    public class StimulationScheduleSessionModel
    {
        [JsonProperty("status")]
        public string? Status { get; set; }
    }

    public class StimulationScheduleWeekModel
    {
        [JsonProperty("week_start_datetime")]
        public DateTimeOffset? WeekStartDate { get; set; }
        /// <summary>
        /// Returns null when the start time is missing; otherwise it converts to device-local time
        /// on every read.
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
        [JsonProperty("week_index")]
        public int WeekIndex { get; set; }
        /// <summary>
        /// Starts empty for the same reason as Weeks: a week without a sessions key still gives an
        /// iterable list.
        /// </summary>
        [JsonProperty("sessions")]
        public IList<StimulationScheduleSessionModel> Sessions { get; set; } = new List<StimulationScheduleSessionModel>();
    }
}
