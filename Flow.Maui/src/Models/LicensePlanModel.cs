/*
 * Describes a license plan from JSON: name, management and subscription flags, a shop link,
 * payment details and a list of plan errors. Each error has a code string, with payment-failed its
 * only named constant, and a timestamp also exposed in local time. Payment details nest one level
 * deeper under the next key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Flow.Maui.Models
{
    public class LicensePlanModel
    {
        [JsonProperty("errors")]
        public IList<LicensePlanErrorModel> Errors { get; set; }

        [JsonProperty("has_other_plans")]
        public Boolean HasOtherPlans { get; set; }

        [JsonProperty("is_subscription")]
        public Boolean IsSubscription { get; set; }

        [JsonProperty("managed_by")]
        public String ManagedBy { get; set; }

        [JsonProperty("managed_by_other")]
        public Boolean ManagedByOther { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("payment")]
        public LicensePlanPaymentModel Payment { get; set; }

        [JsonProperty("shop_link")]
        public String ShopLink { get; set; }
    }

    public class LicensePlanErrorModel
    {
        public static class ErrorCodes
        {
            public const String PAYMENT_FAILED = "payment-failed";
        }

        [JsonProperty("code")]
        public String Code { get; set; }

        [JsonProperty("datetime")]
        public DateTimeOffset DateTime { get; set; }
        /// <summary>
        /// Converted to the device's local offset on each read; the stored instant is unchanged.
        /// </summary>
        public DateTimeOffset LocalDateTime => DateTime.ToLocalTime();
    }

    public class LicensePlanPaymentModel
    {
        [JsonProperty("next")]
        public LicensePlanNextPaymentModel Next { get; set; }
    }
}
