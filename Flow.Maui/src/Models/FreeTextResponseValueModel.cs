/*
 * Reply model for the "free_text" JSON field, empty until set.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class FreeTextResponseValueModel
    {
        [JsonProperty("free_text")]
        public string FreeText { get; set; } = "";
    }
}
