/*
 * Carries the extra error data returned when registering a license owner fails: how many attempts
 * remain, and when the attempt count resets, shown in device-local time.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class RegisterLicenseOwnerErrorMetaModel
    {
        [JsonProperty("num_attempts_remaining")]
        public int? NumAttemptsRemaining;

        [JsonProperty("attempts_reset_datetime")]
        public DateTimeOffset AttemptsResetDatetime { get; set; }

        public DateTimeOffset LocalAttemptsResetDatetime
        {
            get
            {
                return AttemptsResetDatetime.ToLocalTime();
            }
        }
    }
}
