/*
 * Stores a user's answer to an app prompt as a string key, a dictionary value and a UTC response
 * time. Two subclasses build the two answers the app creates: an activation feeling and a
 * stimulation pain rating. Each subclass fixes its own key and stores the answer under a single
 * value key, so the same base shape serializes for both.
 */
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class UserFeatureModel
    {
        [JsonProperty("key")]
        public string? Key;

        [JsonProperty("value")]
        public Dictionary<string, object>? Value;

        [JsonProperty("date_responded")]
        public DateTimeOffset DateResponded { get; set; }
    }

    public class ActivationFeelingModel : UserFeatureModel
    {
        public static class Values
        {
            public const string MUCH_BETTER = "much-better";
            public const string LITTLE_BETTER = "little-better";
            public const string SAME = "same";
            public const string WORSE = "worse";
            public const string MUCH_WORSE = "much-worse";
        }

        private const string KEY = "activation-completed-feeling";
        public const string VALUE_KEY = "feeling";
        /// <summary>
        /// Stores the feeling string under "feeling" and does not check it, so callers should pass
        /// one of the Values constants. The response time is set when the object is built.
        /// </summary>
        public ActivationFeelingModel(string value)
        {
            this.Key = KEY;
            this.Value = new Dictionary<string, object>()
            {
                { VALUE_KEY, value },
            };
            // Now converted to universal time gives the same instant with a zero offset, so the
            // stored time carries no device offset.
            this.DateResponded = DateTimeOffset.Now.ToUniversalTime();
        }
    }

    public class StimulationPainRatingModel : UserFeatureModel
    {
        public static class Values
        {
            public const int NOT_UNCOMFORTABLE = 1;
            public const int LITTLE_UNCOMFORTABLE = 2;
            public const int UNCOMFORTABLE = 3;
            public const int VERY_UNCOMFORTABLE = 4;
            public const int EXTREMELY_UNCOMFORTABLE = 5;
        }

        private const string KEY = "rate-stimulation";
        public const string VALUE_KEY = "rating";
        /// <summary>
        /// Stores the rating as an int under "rating", with no range check; Values runs from 1 for
        /// not uncomfortable to 5 for extremely uncomfortable.
        /// </summary>
        public StimulationPainRatingModel(int value)
        {
            this.Key = KEY;
            this.Value = new Dictionary<string, object>()
            {
                { VALUE_KEY, value },
            };
            this.DateResponded = DateTimeOffset.Now.ToUniversalTime();
        }
    }
}
