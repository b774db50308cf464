/*
 * Carries details of a blocked stimulation start, read from JSON. These are a block type string
 * with its known values in BlockTypes, an optional subscription flag, a URL and an optional nested
 * FirmwareUpdateModel.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class InitStimulationErrorMetaModel
    {
        public static class BlockTypes
        {
            public const String DEVICE_DISABLED = "device-disabled";
            public const String DEVICE_BLACKLISTED = "device-blacklisted";
            public const String FIRMWARE_OUTDATED = "needs-firmware-update";
            public const String USER_STIMULATION_LIMIT = "user-stimulation-limit";
            public const String NO_LICENSE = "no-license";
            public const String LICENSE_EXPIRED = "license-expired";
            public const String LICENSE_TOO_MANY_MEMBERS = "license-too-many-members";
        }

        [JsonProperty("block_type")]
        public String BlockType;

        /// <summary>
        /// Nullable, so a missing or null is_subscription stays null instead of becoming false.
        /// </summary>
        [JsonProperty("is_subscription")]
        public Boolean? IsSubscription;

        [JsonProperty("fix_url")]
        public String FixUrl;

        [JsonProperty("firmware_update")]
        public FirmwareUpdateModel FirmwareUpdate { get; set; }
    }
}
