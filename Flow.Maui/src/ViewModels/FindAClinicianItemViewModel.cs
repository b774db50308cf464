/*
 * A dashboard card for the clinician directory, with its texts and link from localized resources.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

public class FindAClinicianItemViewModel : BaseItemViewModel
{
    public override string Title => Lang.FindAClinician_Card_Title;
    public override string Description => Lang.FindAClinician_Card_Description;
    /// <summary>
    /// When not empty, this makes HomeTemplateSelector pick the large card with a button.
    /// </summary>
    public override string ButtonText => Lang.FindAClinician_Card_Button;
    public override string Url => Lang.WebsiteClinicianDirectory;

    public FindAClinicianItemViewModel(ItemModel itemModel) : base(itemModel)
    {
    }
}
