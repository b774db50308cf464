/*
 * Newtonsoft.Json model for the overview screen. The mandatory, recommended and stimulation items
 * are read into private members and exposed only when their type is supported. Alert items, shop
 * items, the rate-app flag and the clinic-invitation flag pass through unfiltered.
 */
using System.Collections.Generic;
using System.Linq;
using Flow.Maui.Models;
using Newtonsoft.Json;

namespace Flow.Maui.Api.V2;

public class OverviewResponseModel : ComparableResponseModel
{
    [JsonProperty("mandatory_item")]
    private ItemModel MandatoryItemInternal { get; set; }
    public ItemModel MandatoryItem
    {
        get
        {
            // Returns null both when mandatory_item is missing and when its type is unsupported,
            // so callers cannot tell the two cases apart.
            if (MandatoryItemInternal != null && MandatoryItemInternal.IsTypeSupported)
            {
                return MandatoryItemInternal;
            }

            return null;
        }
    }

    [JsonProperty("recommended_items")]
    private IList<ItemModel> RecommendedItemsInternal { get; set; }
    public IEnumerable<ItemModel> RecommendedItems
    {
        get
        {
            // The filter is lazy, and a missing list stays null rather than becoming empty.
            return RecommendedItemsInternal?.Where(item => item.IsTypeSupported);
        }
    }

    [JsonProperty("stimulation_items")]
    private IList<ItemModel> StimulationItemsInternal { get; set; }
    public IEnumerable<ItemModel> StimulationItems
    {
        get
        {
            return StimulationItemsInternal?.Where(item => item.IsTypeSupported);
        }
    }

    [JsonProperty("alert_items")]
    public IList<ItemModel> AlertItems { get; set; }

    [JsonProperty("shop_items")]
    public IList<ItemModel> ShopItems { get; set; }

    [JsonProperty("ask_to_rate_app")]
    public bool AskToRateApp { get; set; }

    [JsonProperty("has_clinic_invitation")]
    public bool HasClinicInvitation { get; set; }
}
