using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// One run of a chat session by the user; Status is one of UserSessionStatuses.
    /// </summary>
    public class UserSessionModel
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("session")]
        public TreatmentSessionModel? Session { get; set; }
    }
}
