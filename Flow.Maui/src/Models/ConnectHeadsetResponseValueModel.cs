using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    /// <summary>
    /// The answer of a headset-connecting chat activity; ErrorCode is a HeadsetErrorCode value.
    /// </summary>
    public class ConnectHeadsetResponseValueModel
    {
        [JsonProperty("connected")]
        public bool Connected { get; set; }
        [JsonProperty("device_id")]
        public string? DeviceId { get; set; }
        [JsonProperty("battery_level")]
        public byte BatteryLevel { get; set; }
        [JsonProperty("error_code")]
        public int ErrorCode { get; set; }
    }
}
