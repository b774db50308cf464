/*
 * Describes a firmware update from JSON: whether it is required, a version and display name, a
 * title and description, a 64-bit checksum and the firmware zip URL. InitStimulationErrorMetaModel
 * nests it under firmware_update.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class FirmwareUpdateModel
    {
        [JsonProperty("required")]
        public bool Required;

        [JsonProperty("version")]
        public string Version;

        [JsonProperty("version_name")]
        public string VersionName;

        [JsonProperty("title")]
        public string Title;

        [JsonProperty("description")]
        public string Description;

        [JsonProperty("checksum")]
        public long Checksum;

        [JsonProperty("firmware_zip_url")]
        public string FirmwareZipUrl;
    }
}
