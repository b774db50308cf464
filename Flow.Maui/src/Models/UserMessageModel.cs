/*
 * Describes one guided chat message: its text, media, the response options offered and chosen, and
 * an optional interactive activity. Newtonsoft fills the raw activity_state and response_value
 * fields as loose JSON. The OnDeserialized hook then turns them into typed objects, picking the
 * class from ActivityType and ResponseType, so those two strings must already be set when the hook
 * runs. Further classes give the typed shapes for scheduling offsets, games, timers and the MADRS
 * questionnaire with its feedback.
 */
using System.Collections;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Flow.Maui.Models
{
    public class UserMessageModel
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";
        [JsonProperty("text")]
        public string Text { get; set; } = "";
        [JsonProperty("type")]
        public string Type { get; set; } = "";
        [JsonProperty("media")]
        public MessageMediaContent? Media;
        /// <summary>
        /// The default "default-options" is the one value NeedsResponse treats as needing no answer
        /// unless options exist.
        /// </summary>
        [JsonProperty("response_type")]
        public string ResponseType { get; set; } = "default-options";
        [JsonProperty("options")]
        public IList<MessageResponseOptionModel>? Options { get; set; }
        [JsonProperty("response_options")]
        public IList<MessageResponseOptionModel>? SelectedOptions { get; set; }
        /// <summary>
        /// Returns the first of the chosen response options, or null when none were chosen.
        /// </summary>
        public MessageResponseOptionModel? SelectedOption
        {
            get
            {
                if (SelectedOptions != null && SelectedOptions.Count > 0)
                {
                    return SelectedOptions[0];
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Checks a proposed count of answers against the limits. The lower bound is at least 1
        /// even when MinNumResponses is -1 or 0, and a MaxNumResponses of -1 means no upper bound.
        /// For example, with min 2 and max 3, counts 2 and 3 pass and 1 and 4 fail; with both at
        /// -1, any count of 1 or more passes.
        /// </summary>
        public bool ValidateNumResponses(int numResponses)
        {
            return (numResponses >= Math.Max(this.MinNumResponses, 1))
                && (numResponses <= this.MaxNumResponses || this.MaxNumResponses == -1);
        }
        [JsonProperty("min_num_responses")]
        public int MinNumResponses { get; set; } = -1;
        [JsonProperty("max_num_responses")]
        public int MaxNumResponses { get; set; } = -1;
        /// <summary>
        /// Not mapped from JSON, so it stays null unless app code sets it.
        /// </summary>
        public UserMessageModel? RetryMessage { get; set; }
        public bool HasResponded { get; set; } = false;
        /// <summary>
        /// True when options were chosen or a typed response value exists, independent of the
        /// HasResponded flag.
        /// </summary>
        public bool HasResponse
        {
            get
            {
                return (SelectedOptions != null && SelectedOptions.Count > 0)
                    || this.ResponseValue is not null;
            }
        }
        /// <summary>
        /// True for any typed response (datetime, free-text and so on) or when there are options to
        /// pick from.
        /// </summary>
        public bool NeedsResponse
        {
            get
            {
                return this.ResponseType != "default-options"
                    || (this.Options != null && this.Options.Count > 0);
            }
        }
        /// <summary>
        /// Raw JSON for the response value; DeserializeResponseValue turns it into the typed
        /// ResponseValue.
        /// </summary>
        [JsonProperty("response_value")]
        public object? _responseValue { get; set; }
        public object? ResponseValue { get; set; }
        [JsonProperty("activity_type")]
        public string ActivityType { get; set; } = "base";
        /// <summary>
        /// Raw JSON for the activity state, either a JSON string or an object;
        /// DeserializeActivityState converts it.
        /// </summary>
        [JsonProperty("activity_state")]
        public object? _activity_state { get; set; }
        public object? ActivityState { get; set; }

        /// <summary>
        /// Builds the typed ActivityState from the raw value. A string is parsed as JSON text, and
        /// anything else is cast to JObject. Any exception, including a bad cast or malformed text,
        /// is caught and leaves ActivityState unchanged.
        /// </summary>
        private void DeserializeActivityState()
        {
            if (_activity_state != null)
            {
                try
                {
                    JObject? jObject;
                    if (_activity_state is string)
                    {
                        jObject = JsonConvert.DeserializeObject<JObject>((string)_activity_state);
                    }
                    else
                    {
                        jObject = (JObject)_activity_state;
                    }
                    // The three schedule activity types share one state class; "base" and any
                    // unlisted type fall to the default and leave ActivityState null.
                    switch (ActivityType)
                    {
                        case "schedule-item":
                        case "schedule-session":
                        case "schedule-task":
                            ActivityState = jObject?.ToObject<ScheduleActivityState>();
                            break;
                        case "game-nback":
                            ActivityState = jObject?.ToObject<GameActivityState>();
                            break;
                        case "timed":
                            ActivityState = jObject?.ToObject<TimedActivityState>();
                            break;
                        case "madrs":
                            ActivityState = jObject?.ToObject<MadrsActivityStateModel>();
                            break;
                        case "madrs-feedback":
                            ActivityState = jObject?.ToObject<MadrsFeedbackActivityState>();
                            break;
                        default:
                            break;
                    }
                }
                catch (ArgumentNullException)
                {
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Works like DeserializeActivityState but keys on ResponseType. Only "datetime" and
        /// "free-text" get a typed value, so other response types leave ResponseValue null even
        /// when raw JSON is present.
        /// </summary>
        private void DeserializeResponseValue()
        {
            if (_responseValue != null)
            {
                try
                {
                    JObject? jObject;
                    if (_responseValue is string)
                    {
                        jObject = JsonConvert.DeserializeObject<JObject>((string)_responseValue);
                    }
                    else
                    {
                        jObject = (JObject)_responseValue;
                    }
                    switch (ResponseType)
                    {
                        case "datetime":
                            ResponseValue = jObject?.ToObject<DatetimeResponseValueModel>();
                            break;
                        case "free-text":
                            ResponseValue = jObject?.ToObject<FreeTextResponseValueModel>();
                            break;
                        default:
                            break;
                    }
                }
                catch (ArgumentNullException)
                {
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Newtonsoft calls this once the whole object is filled, which is why the type strings can
        /// be used here. The two conversions are independent of each other.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            DeserializeActivityState();
            DeserializeResponseValue();
        }
    }

    public class GameActivityState
    {
        [JsonProperty("num_rounds")]
        public int NumRounds { get; set; }
        [JsonProperty("game_type")]
        public string? GameType { get; set; }
    }

    public class ScheduleActivityState
    {
        /// <summary>
        /// Private fields still fill from JSON through their JsonProperty attributes; each offset
        /// is read as seconds from now.
        /// </summary>
        [JsonProperty("min_offset")] private int minOffset = 0;
        [JsonProperty("max_offset")] private int maxOffset = 0;
        [JsonProperty("recommended_offset")] private int recommendedOffset = 0;

        /// <summary>
        /// Computed from the current time on every read, so repeated reads drift forward. A
        /// positive offset counts in seconds, while zero or a negative value falls back to 5
        /// minutes. For example, a min_offset of 3600 gives one hour from now.
        /// </summary>
        public DateTimeOffset MinDatetime { get =>
                minOffset > 0 ? DateTimeOffset.Now + TimeSpan.FromSeconds((double)this.minOffset)
                    : DateTimeOffset.Now + TimeSpan.FromMinutes(5);
        }
        /// <summary>
        /// Falls back to one day from now when max_offset is not positive.
        /// </summary>
        public DateTimeOffset MaxDatetime  { get =>
                maxOffset > 0 ? DateTimeOffset.Now + TimeSpan.FromSeconds((double)this.maxOffset)
                    : DateTimeOffset.Now + TimeSpan.FromDays(1);
        }
        /// <summary>
        /// Also falls back to one day from now when recommended_offset is not positive.
        /// </summary>
        public DateTimeOffset RecommendedDatetime { get =>
                recommendedOffset > 0 ? DateTimeOffset.Now + TimeSpan.FromSeconds((double)this.recommendedOffset)
                    : DateTimeOffset.Now + TimeSpan.FromDays(1);
        }
    }

    public class TimedActivityState
    {
        [JsonProperty("length")]
        public int Length { get; set; }
    }

    public class MadrsActivityStateModel
    {
        [JsonProperty("question_texts")]
        public IList<MadrsQuestionTextModel>? QuestionTexts { get; set; }
        [JsonProperty("question_backgrounds")]
        public IList<MadrsQuestionBackgroundModel>? QuestionBackgrounds { get; set; }
    }

    public class MadrsFeedbackActivityState
    {
        [JsonProperty("madrs_results")]
        public IList<MadrsResultModel>? MadrsResults { get; set; }
    }

    public class MadrsQuestionTextModel
    {
        [JsonProperty("title")]
        public string? Title { get; set; }
        [JsonProperty("text")]
        public string? Text { get; set; }
        /// <summary>
        /// Uses the same type as the question itself, so each response has a title, text and
        /// possibly its own nested responses.
        /// </summary>
        [JsonProperty("responses")]
        public IList<MadrsQuestionTextModel>? Responses { get; set; }
    }
}
