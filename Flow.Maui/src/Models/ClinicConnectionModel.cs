/*
 * Represents a user's link to a clinic as read from JSON, with the inviting clinician, a status
 * string and offset timestamps that are also exposed in local time.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class ClinicConnectionModel
    {
        /// <summary>
        /// Known values for Status; the property itself is a free string, so other values are not
        /// rejected.
        /// </summary>
        public static class ConnectionStatuses
        {
            public const String PENDING = "pending";
            public const String ACTIVE = "active";
            public const String INACTIVE = "inactive";
            public const String DISMISSED = "dismissed";
        }

        [JsonProperty("clinic")]
        public ClinicModel Clinic { get; set; }

        [JsonProperty("invited_by")]
        public ClinicianModel Clinician { get; set; }

        [JsonProperty("status")]
        public String Status { get; set; }

        [JsonProperty("date_created")]
        public DateTimeOffset DateCreated { get; set; }
        /// <summary>
        /// Converted to the device's local offset on each read; the stored value is unchanged.
        /// </summary>
        public DateTimeOffset LocalDateCreated => DateCreated.ToLocalTime();

        [JsonProperty("date_joined")]
        public DateTimeOffset? DateJoined { get; set; }
        /// <summary>
        /// Falls back to DateCreated when date_joined is null or absent, so such a connection shows
        /// its creation time as its join time.
        /// </summary>
        public DateTimeOffset LocalDateJoined => (DateJoined ?? DateCreated).ToLocalTime();
    }
}
