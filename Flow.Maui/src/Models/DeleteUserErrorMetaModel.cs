/*
 * Carries the block_type value from a user deletion error; BlockTypes lists the known values,
 * though BlockType is a plain string field that accepts any value.
 */
using Newtonsoft.Json;
using System;

namespace Flow.Maui.Models
{
    public class DeleteUserErrorMetaModel
    {
        public static class BlockTypes
        {
            public const String CLINICIAN = "clinician";
            public const String RETURN_REQUEST = "return-request";
            public const String SUBSCRIPTION = "subscription";
            public const String ORDER = "order";
        }

        [JsonProperty("block_type")]
        public String BlockType;
    }
}
