/*
 * Describes one item from JSON, identified by a type string and optionally a session key. It also
 * carries a title, icon, schedule date, dismiss flags, an attached user session and nested
 * ItemMetaModel metadata. IsTypeSupported checks Type against ItemTypes.All and excludes one
 * session key, while IsCompleted only reports whether a user session is attached. CourseModel
 * holds its sessions as these items.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class ItemModel
    {
        public static class ItemTypes
        {
            public const string CHAT_SESSION = "chat-session";
            public const string BT_SESSION = "bt-session";
            public const string INVITE_NORNEZA = "invite-norneza";
            public const string PAYMENT_FAILED = "subscription-payment-failed";
            public const string ADHERENCE_ALERT = "adherence-alert";
            public const string ACTIVATION_PROGRESS = "activation-progress";
            public const string PRIVACY_POLICY = "privacy-policy";
            public const string MADRS = "madrs-questionnaire";
            public const string STIMULATION_RESET_AVAILABLE = "stimulation-reset-available-alert";

            public const string HEADSET_INVITATION = "license-member-invitation";

            public const string STIMULATION_INTRO = "intro-to-stimulation";
            public const string STIMULATION = "time-to-stimulate";
            public const string SHOP_WEBSITE = "shop-flow-website";
            public const string SHOP_PADS = "shop-flow-website-pads";
            public const string FIND_A_CLINICIAN_SUPPORT = "find-clinician-support";
            public const string FIND_CLINICIAN_PERSONALIZED_SCHEDULE = "find-clinician-personalized_schedule";
            public const string LONG_TERM_USAGE = "long-term-use";
            /// <summary>
            /// Only ten of the declared types are listed here; others such as INVITE_NORNEZA,
            /// ADHERENCE_ALERT, HEADSET_INVITATION or LONG_TERM_USAGE make IsTypeSupported false.
            /// </summary>
            public static readonly string[] All = new[] 
            {
                CHAT_SESSION,
                BT_SESSION,
                PAYMENT_FAILED,
                ACTIVATION_PROGRESS,
                PRIVACY_POLICY,
                MADRS,
                STIMULATION_INTRO,
                STIMULATION,
                SHOP_WEBSITE,
                SHOP_PADS,
            };
        }

        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("session_key")]
        public string SessionKey { get; set; }

        /// <summary>
        /// Defaults to empty when type is absent, and an empty type is not in All, so such an item
        /// is unsupported.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = "";

        [JsonProperty("session_type")]
        public string SessionType { get; set; } = "";

        [JsonProperty("title")]
        public string Title { get; set; } = "";

        [JsonProperty("course_icon_url_png")]
        public string CourseIconUrl { get; set; } = "";

        /// <summary>
        /// A private instance field, which Newtonsoft does not serialize by default; it holds the
        /// one session key that IsTypeSupported rejects.
        /// </summary>
        private string NORNEZA_FOLLOW_UP_SESSION_KEY = "ses-treatment-tracking";
        /// <summary>
        /// Both conditions must hold: a chat-session item with session key ses-treatment-tracking
        /// is rejected, while the same type with any other key or a null key is accepted.
        /// </summary>
        public bool IsTypeSupported => ItemTypes.All.Contains(Type) && SessionKey != NORNEZA_FOLLOW_UP_SESSION_KEY;

        [JsonProperty("is_dismissible")]
        public bool IsDismissible { get; set; }

        [JsonProperty("always_enabled")]
        public bool AlwaysEnabled { get; set; }

        [JsonProperty("user_session")]
        public UserSessionModel UserSession { get; set; }

        public bool IsCompleted
        {
            get
            {
                // Completion depends only on whether user_session was present, not on anything
                // inside it.
                return UserSession != null;
            }
        }

        [JsonProperty("date_scheduled")]
        public DateTimeOffset? DateScheduled { get; set; }
        /// <summary>
        /// Null when no schedule date was sent; otherwise it is converted to local time on each
        /// read.
        /// </summary>
        public DateTimeOffset? LocalDateScheduled => DateScheduled?.ToLocalTime();

        [JsonProperty("meta")]
        public ItemMetaModel Meta { get; set; }
    }
}
