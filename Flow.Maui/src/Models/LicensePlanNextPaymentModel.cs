/*
 * Holds the next license payment as read from JSON (amount, currency and due time) and adds a
 * device-local view of that time for display.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class LicensePlanNextPaymentModel
    {
        [JsonProperty("amount")]
        public double Amount { get; set; }
        [JsonProperty("currency")]
        public string? Currency { get; set; }
        [JsonProperty("datetime")]
        public DateTimeOffset DateTime { get; set; }
        /// <summary>
        /// Computed again on every read, so it follows the device's current time zone rather than
        /// the offset sent in the JSON.
        /// </summary>
        public DateTimeOffset LocalDateTime
        {
            get
            {
                return DateTime.ToLocalTime();
            }
        }
    }
}
