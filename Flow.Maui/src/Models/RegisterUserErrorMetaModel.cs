/*
 * Extra detail for a failed user registration: which submitted value failed and a string error
 * code, meant to be matched against the ErrorCodes constants.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class RegisterUserErrorMetaModel
    {
        /// <summary>
        /// Known ErrorCode strings; ErrorCode is a plain string, so any other code still
        /// deserializes.
        /// </summary>
        public static class ErrorCodes
        {
            public const string UNKNOWN = "unknown";
            public const string INVALID_EMAIL = "invalid-email";
            public const string TOO_SHORT_PASSWORD = "too-short-password";
            public const string TOO_COMMON_PASSWORD = "too-common-password";
        }

        [JsonProperty("value_key")]
        public string? ValueKey;
        [JsonProperty("error_code")]
        public string? ErrorCode;
    }
}
