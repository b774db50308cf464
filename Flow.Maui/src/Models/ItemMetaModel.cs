/*
 * Bundles optional metadata that an ItemModel carries under its meta key: progress counts,
 * questionnaire values, a feeling response map, prompt flags, order and cancellation links, an
 * owner email and a stimulation availability time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Flow.Maui.Models
{
    public class ItemMetaModel
    {
        [JsonProperty("current")]
        public Int32 Current { get; set; }

        [JsonProperty("total")]
        public Int32 Total { get; set; }

        [JsonProperty("madrs-improvement")]
        public float MadrsImprovement { get; set; }

        [JsonProperty("feeling-response")]
        public Dictionary<string, string> FeelingResponse { get; set; }

        [JsonProperty("order_num")]
        public Int32 MadrsOrderNumber { get; set; }

        /// <summary>
        /// Nullable flags keep an absent key distinct from an explicit false.
        /// </summary>
        [JsonProperty("ask_for_promoter_score")]
        public Boolean? ShouldAskForPromoterScore { get; set; }

        [JsonProperty("should_show_phq9")]
        public Boolean? ShouldShowPhq9 { get; set; }

        /// <summary>
        /// Defaults to empty, so the URL reads as an empty string when the key is absent from the
        /// JSON.
        /// </summary>
        [JsonProperty("order_url")]
        public String OrderUrl { get; set; } = "";

        [JsonProperty("cancellation_url")]
        public String CancellationUrl { get; set; } = "";

        [JsonProperty("owner_email")]
        public String LicenseInvitationOwnerEmail { get; set; }

        [JsonProperty("stimulation_available_datetime")]
        public DateTimeOffset? StimulationAvailableDate { get; set; }
        /// <summary>
        /// Stays null when no availability time was sent; otherwise it is converted to local time
        /// on each read.
        /// </summary>
        public DateTimeOffset? LocalStimulationAvailableDate => StimulationAvailableDate?.ToLocalTime();
    }
}
