/*
 * The MADRS questionnaire home item. It shows fixed localized title and description text and a
 * bundled icon, and IsGrayedOut always returns false, so it is never grayed out.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels
{
    public class MadrsItemViewModel : BaseItemViewModel
    {
        public MadrsItemViewModel(ItemModel itemModel) : base(itemModel) {
        }

        public override string Title => Lang.HomeSubPage_MadrsItem_Title;

        public override string Description => Lang.HomeSubPage_MadrsItem_Description;

        public override ImageSource? Icon => "madrs_icon.png";

        public override bool IsGrayedOut => false;
    }


}
