/*
 * Describes shared license seats read from JSON: the seat holders and a count of seats still free.
 * Each member carries string status and type values that are meant to be compared against the
 * constants nested in SeatMemberModel. IsCaller marks the entry flagged by the server's is_caller
 * field.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class SeatsModel
    {
        [JsonProperty("members")]
        public IList<SeatMemberModel> Members { get; set; }

        [JsonProperty("num_available")]
        public int NumAvailable { get; set; }
    }

    public class SeatMemberModel
    {
        /// <summary>
        /// String values expected in Status; an unlisted value from the server still deserializes
        /// because Status is a plain string.
        /// </summary>
        public static class Statuses
        {
            public const string PENDING = "pending";
            public const string ACTIVE = "active";
            public const string EXPIRED = "expired";
        }

        public static class Types
        {
            public const string OWNER = "owner";
            public const string MEMBER = "member";
        }

        [JsonProperty("email")]
        public string? Email { get; set; }
        [JsonProperty("is_caller")]
        public bool IsCaller { get; set; }
        [JsonProperty("status")]
        public string? Status { get; set; }
        [JsonProperty("type")]
        public string? Type { get; set; }
    }
}
