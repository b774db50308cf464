/*
 * Newtonsoft.Json model for a therapy program. Courses and the home flag map directly. Recommended
 * items are read into a private list and exposed only after filtering to supported types.
 */
using System.Collections.Generic;
using System.Linq;
using Flow.Maui.Models;
using Newtonsoft.Json;

namespace Flow.Maui.Api.V2;

public class BehaviouralTherapyProgramResponseModel : ComparableResponseModel
{
    [JsonProperty("home_has_mandatory_item")]
    public bool HomeHasMandatoryItem;

    [JsonProperty("courses")]
    public IList<CourseModel> Courses { get; set; }

    [JsonProperty("recommended_items")]
    private IList<ItemModel> RecommendedItemsInternal { get; set; }
    public IEnumerable<ItemModel> RecommendedItems
    {
        get
        {
            // This is null when recommended_items is absent. The filter is lazy, so
            // IsTypeSupported runs again on each enumeration.
            return RecommendedItemsInternal?.Where(item => item.IsTypeSupported);
        }
    }
}
