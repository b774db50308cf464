/*
 * The generic item that the factory falls back to. Its icon is CourseIconUrl when HasValue() is
 * true; otherwise, or with no model, it is the bundled stimulation intro image.
 */
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.ViewModels;

public class ItemViewModel : BaseItemViewModel
{
    public override ImageSource? Icon => ItemModel?.CourseIconUrl.HasValue() == true ? ItemModel.CourseIconUrl : "stimulation_intro_icon.png";

    public ItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
