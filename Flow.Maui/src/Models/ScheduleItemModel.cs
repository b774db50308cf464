/*
 * One item on the user's schedule, read from JSON with its type, completion and reminder flags,
 * title, text and scheduled time. It adds a local-time view of the scheduled time for display.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class ScheduleItemModel
    {
        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft matches it by member name; its match is
        /// case-insensitive, so a JSON id key fills it.
        /// </summary>
        public string? id { get; set; }
        [JsonProperty("item_type")]
        public string? ItemType { get; set; }
        [JsonProperty("completed")]
        public bool Completed { get; set; }
        [JsonProperty("remind")]
        public bool Remind { get; set; }
        [JsonProperty("title")]
        public string? Title { get; set; }
        [JsonProperty("text")]
        public string? Text { get; set; }
        [JsonProperty("date_scheduled")]
        public DateTimeOffset DateScheduled { get; set; }
        /// <summary>
        /// Computed from DateScheduled on every read.
        /// </summary>
        public DateTimeOffset LocalDateScheduled
        {
            get
            {
                return DateScheduled.ToLocalTime();
            }
        }
    }
}
