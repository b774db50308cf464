/*
 * Carries error details for a license invitation from JSON: an action string and the license's
 * connection type, status and owner email. ConnectionTypes lists the owner and member values, and
 * both classes use public fields rather than properties.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class LicenseInvitationErrorMetaModel
    {
        [JsonProperty("action")]
        public String Action;

        [JsonProperty("license")]
        public LicenseInvitationErrorLicenseInfo License;
    }

    public class LicenseInvitationErrorLicenseInfo
    {
        public static class ConnectionTypes
        {
            public const String OWNER = "owner";
            public const String MEMBER = "member";
        }

        [JsonProperty("connection_type")]
        public String ConnectionType;

        [JsonProperty("status")]
        public String Status;

        [JsonProperty("owner_email")]
        public String OwnerEmail;
    }
}
