/*
 * Home-page stimulation item that unlocks on its available date. IsToday compares that date with
 * today's calendar date, and both Icon and IsLocked follow from it.
 */
using Flow.Maui.Localization;
using Flow.Maui.Models;
using Flow.Maui.Utils;

namespace Flow.Maui.ViewModels;

public class StimulationItemViewModel : BaseItemViewModel
{
    private readonly DateTimeOffset localStimulationAvailable;
    
    public override string Title => Lang.HomeSubPage_StimulationItem_Title;
    public override string ScheduledDate => localStimulationAvailable.GetNameOfTheDay();
    public override ImageSource Icon => IsToday ? "stimulation_icon_dark.png" : "stimulation_icon_light.png";
    public override bool IsLocked => !IsToday;
    /// <summary>
    /// Compares date parts only, so any earlier day also counts as today. For example, an item
    /// available on Tuesday and viewed on Monday is locked and shows the light icon.
    /// </summary>
    public override bool IsToday => localStimulationAvailable.Date <= DateTimeOffset.Now.Date;

    /// <summary>
    /// Passes null to the base and keeps only the date. itemModel itself must be non-null; a
    /// missing Meta or date falls back to now, which leaves the item unlocked.
    /// </summary>
    public StimulationItemViewModel(ItemModel itemModel) : base(itemModel: null)
    {
        localStimulationAvailable = itemModel.Meta?.LocalStimulationAvailableDate ?? DateTimeOffset.Now;
    }
}
