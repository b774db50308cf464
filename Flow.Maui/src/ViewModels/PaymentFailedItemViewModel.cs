/*
 * Home-page warning item for a failed payment: a fixed localized title and description with a
 * warning icon, while the item model goes to the base unchanged.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class PaymentFailedItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_PaymentFailedItem_Title;
    public override string Description => Lang.HomeSubPage_PaymentFailedItem_Description;
    public override ImageSource Icon => "warning_icon.png";
    
    public PaymentFailedItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
