/*
 * Shows an adherence alert with a fixed localized title and description and a warning icon; the
 * item model only goes to the base class.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.ViewModels
{
    public class AdherenceAlertItemViewModel : BaseItemViewModel
    {
        public override string Title => Lang.HomeSubPage_AdherenceAlertItem_Title;
        public override string Description => Lang.HomeSubPage_AdherenceAlertItem_Description;
        public override ImageSource Icon => (ImageSource)"warning_icon.png";

        public AdherenceAlertItemViewModel(ItemModel itemModel) : base(itemModel)
        {
        }
    }
}
