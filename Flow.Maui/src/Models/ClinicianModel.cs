/*
 * Holds a clinician's name, contact details and status from JSON, together with a nested
 * ClinicModel; ClinicConnectionModel reads it from the invited_by key.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class ClinicianModel
    {
        [JsonProperty("honorific")]
        public String Honorific { get; set; }

        [JsonProperty("first_name")]
        public String FirstName { get; set; }

        [JsonProperty("last_name")]
        public String LastName { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("phone_number")]
        public String PhoneNumber { get; set; }

        [JsonProperty("status")]
        public String Status { get; set; }

        [JsonProperty("clinic")]
        public ClinicModel Clinic { get; set; }
    }
}
