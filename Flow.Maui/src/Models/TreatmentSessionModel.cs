using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// The definition of a chat session, shared by every user's run of it.
    /// </summary>
    public class TreatmentSessionModel
    {
        [JsonProperty("key")]
        public string Key { get; set; } = "";
        [JsonProperty("index")]
        public int Index { get; set; }
    }
}
