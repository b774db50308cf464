/*
 * Defines an event record whose lower-case property names act as its JSON keys under default
 * serialization, with EventTypes listing the known values for type.
 */
namespace Flow.Maui.Models
{
    public class EventModel
    {
        public static class EventTypes
        {
            public const string STIMULATION = "stimulation";
            public const string TINGLE = "tingle";
            public const string STIMULATION_IN_CLINIC = "stimulation-in-clinic";
            public const string DEVICE_FIRMWARE_UPDATED = "device-firmware-updated";
        }

        public string user { get; set; }
        public string event_id { get; set; }
        public string device { get; set; }
        public string type { get; set; }
        /// <summary>
        /// date_logged is kept as a raw string rather than a parsed date, and data is typed as
        /// object so it accepts any payload shape.
        /// </summary>
        public string date_logged { get; set; }
        public float value { get; set; }
        public object data { get; set; }
    }
}
