/*
 * Reply model that reads the "datetime" JSON field into a DateTime.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class DatetimeResponseValueModel
    {
        [JsonProperty("datetime")]
        public DateTime Datetime { get; set; }
    }
}
