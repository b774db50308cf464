/*
 * A user account as it is read from and written to JSON under the snake_case names given: its id,
 * email, and flags for a confirmed email and approved privacy and terms-of-use agreements.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class UserModel
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";
        [JsonProperty("email")]
        public string Email { get; set; } = "";
        [JsonProperty("email_confirmed")]
        public bool IsEmailConfirmed { get; set; }
        [JsonProperty("privacy_approved")]
        public bool PrivacyApproved { get; set; }
        [JsonProperty("terms_of_use_approved")]
        public bool TermsOfUseApproved { get; set; }
    }
}
