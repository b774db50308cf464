/*
 * Home-page introduction item for stimulation: a localized title and its own icon, while the item
 * model goes to the base unchanged.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class StimulationIntroItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_StimulationIntroItem_Title;
    public override ImageSource Icon => "stimulation_intro_icon.png";
    
    public StimulationIntroItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
