using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// One MADRS-S self-assessment: nine item scores of 0 to 6 (null until answered), the total of
    /// 0 to 54 and when it was taken. Severity and the suicidal-risk flag are derived on each read.
    /// </summary>
    public class MadrsResultModel
    {
        public enum MadrsSeverity
        {
            Minimal,
            Mild,
            Moderate,
            Severe
        }

        /// <summary>
        /// Item 9, zest for life, whose highest answers speak of wishing to die.
        /// </summary>
        private const int ZEST_FOR_LIFE_INDEX = 8;

        [JsonProperty("datetime")]
        public DateTimeOffset Datetime { get; set; }
        public DateTimeOffset DatetimeLocal => Datetime.ToLocalTime();
        [JsonProperty("scores")]
        public int?[] Scores { get; set; } = new int?[9];
        [JsonProperty("total_score")]
        public int TotalScore { get; set; }
        [JsonProperty("seconds_spent")]
        public int SecondsSpent { get; set; }

        /// <summary>
        /// The bands of the result page's scale: 0-12, 13-19, 20-34 and 35-54.
        /// </summary>
        public MadrsSeverity Severity => TotalScore switch
        {
            < 13 => MadrsSeverity.Minimal,
            < 20 => MadrsSeverity.Mild,
            < 35 => MadrsSeverity.Moderate,
            _ => MadrsSeverity.Severe
        };

        public bool HasSuicidalRisk => Scores.Length > ZEST_FOR_LIFE_INDEX && Scores[ZEST_FOR_LIFE_INDEX] >= 4;
    }
}
