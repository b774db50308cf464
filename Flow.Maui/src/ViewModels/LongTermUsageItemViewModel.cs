/*
 * The long-term-use home item. Its title, description, button text and image are fixed localized
 * strings and a bundled picture. Of the item's data, only Type is kept, copied into ItemType.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels
{

    public class LongTermUsageItemViewModel : BaseItemViewModel
    {
        public string ItemType;

        public LongTermUsageItemViewModel(ItemModel itemModel) : base(itemModel) {
            this.ItemType = itemModel.Type;
        }

        public override string Title => Lang.HomeSubPage_LongTermUsageItem_Title;

        public override string Description => Lang.HomeSubPage_LongTermUsageItem_Description;

        public override string ButtonText => Lang.HomeSubPage_LongTermUsageItem_Button;
       
        public override ImageSource? Image => "long_term_usage.png";
    }
}
