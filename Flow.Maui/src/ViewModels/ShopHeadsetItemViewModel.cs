/*
 * Home-page shop item for the headset. Its title, description, button text and target Url all come
 * from Lang, so the link can differ by language. The image is a fixed file.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class ShopHeadsetItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_ShopHeadsetItem_Title;
    public override string Description => Lang.HomeSubPage_ShopHeadsetItem_Description;
    public override string ButtonText => Lang.HomeSubPage_ShopHeadsetItem_Button;
    public override ImageSource Image => "shop_headset.jpg";
    public override string Url => Lang.WebsiteShopUrl;
    
    public ShopHeadsetItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
