/*
 * Home-page privacy-policy alert item: a localized title with a warning icon, while the item model
 * goes to the base unchanged.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class PrivacyPolicyItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_PrivacyPolicyAlertItem_Title;
    public override ImageSource Icon => "warning_icon.png";
    
    public PrivacyPolicyItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
