/*
 * Describes a course from JSON: display text, an image URL and color, its sessions as ItemModel
 * entries, a lock flag and a completed index. IsCompleted is derived from the session count and
 * that index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Flow.Maui.Models
{
    public class CourseModel
    {

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("summary")]
        public string Summary { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("card_image_url_png")]
        public string CardImageUrl { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("sessions")]
        public IList<ItemModel> Sessions { get; set; }

        [JsonProperty("locked")]
        public bool IsLocked { get; set; }

        [JsonProperty("completed_index")]
        public Int32 CompletedIndex { get; set; }

        /// <summary>
        /// True when CompletedIndex points at the last session: with 5 sessions and CompletedIndex
        /// 4, 5 == 4 + 1 holds. Null Sessions always gives false.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return Sessions != null && Sessions.Count == CompletedIndex + 1;
            }
        }
    }
}
