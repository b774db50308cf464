using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// One PHQ-9 questionnaire: a score per question (null until answered) and the time spent.
    /// </summary>
    public class Phq9ResultModel
    {
        [JsonProperty("scores")]
        public int?[] Scores { get; set; } = new int?[9];
        [JsonProperty("seconds_spent")]
        public int SecondsSpent { get; set; }
    }
}
