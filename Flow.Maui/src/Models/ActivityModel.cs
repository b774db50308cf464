/*
 * Maps an activity JSON object onto properties through Newtonsoft.Json attribute names; for
 * example, the snake_case key in_overview fills DisplayInOverview.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class ActivityModel
    {
        [JsonProperty("started")]
        public bool Started { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("duration")]
        public double Duration { get; set; }

        [JsonProperty("in_overview")]
        public bool DisplayInOverview { get; set; }
    }
}
