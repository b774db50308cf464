/*
 * Home-page shop item for pads, built like the headset item. Its texts and target Url are
 * localized through Lang, and its image is a fixed file.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class ShopPadsItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_ShopPadsItem_Title;
    public override string Description => Lang.HomeSubPage_ShopPadsItem_Description;
    public override string ButtonText => Lang.HomeSubPage_ShopPadsItem_Button;
    public override ImageSource Image => "shop_pads.png";
    public override string Url => Lang.WebsitePadsUrl;
    
    public ShopPadsItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
