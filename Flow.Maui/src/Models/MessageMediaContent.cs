using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// Media attached to a chat message or listed in the archive; Provider is one of MediaProvider,
    /// and for YouTube ProviderId is the video id.
    /// </summary>
    public class MessageMediaContent
    {
        [JsonProperty("provider")]
        public string Provider { get; set; } = "";
        [JsonProperty("provider_id")]
        public string ProviderId { get; set; } = "";
        [JsonProperty("title")]
        public string Title { get; set; } = "";
        [JsonProperty("thumbnail_url")]
        public string ThumbnailUrl { get; set; } = "";

        public bool IsVideo => Provider == MediaProvider.YOUTUBE;
    }
}
