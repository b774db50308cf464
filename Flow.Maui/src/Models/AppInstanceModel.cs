/*
 * Describes an app installation for JSON. Only AppId has an explicit key name, so under default
 * Newtonsoft settings the other properties use their own names as keys.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class AppInstanceModel
    {
        [JsonProperty("app_id")]
        public string AppId { get; set; }
        public string AppVersion { get; set; }
        public string Platform { get; set; }
        public string FcmToken { get; set; }
    }
}
