/*
 * A dashboard item wrapping its ItemModel, but with a localized title and description.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class NornezaItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.HomeSubPage_NornezaItem_Title;
    public override string Description => Lang.HomeSubPage_NornezaItem_Description;

    public NornezaItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
