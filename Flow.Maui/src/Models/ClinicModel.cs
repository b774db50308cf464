/*
 * Holds a clinic's identity and contact details as deserialized from JSON, each one a string
 * mapped to a snake_case key; it is nested in both ClinicConnectionModel and ClinicianModel.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class ClinicModel
    {
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("phone_number")]
        public String PhoneNumber { get; set; }

        [JsonProperty("street_address")]
        public String StreetAddress { get; set; }

        [JsonProperty("post_code")]
        public String PostCode { get; set; }

        [JsonProperty("city")]
        public String City { get; set; }

        [JsonProperty("country_code")]
        public String CountryCode { get; set; }
    }
}
