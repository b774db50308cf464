/*
 * Pairs a license key string with its plan details, which are deserialized into a nested
 * LicensePlanModel.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class LicenseModel
    {
        [JsonProperty("key")]
        public String Key { get; set; }

        [JsonProperty("plan")]
        public LicensePlanModel Plan { get; set; }
    }
}
