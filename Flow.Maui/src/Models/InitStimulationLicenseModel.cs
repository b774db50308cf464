/*
 * Holds a single JSON flag, activated_now, in a public field.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class InitStimulationLicenseModel
    {
        [JsonProperty("activated_now")]
        public Boolean ActivatedNow;
    }
}
