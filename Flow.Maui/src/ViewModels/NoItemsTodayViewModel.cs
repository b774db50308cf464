/*
 * Placeholder home-page item that passes null to the base instead of an item model.
 */
using Flow.Maui.Localization;

namespace Flow.Maui.ViewModels;

public class NoItemsTodayViewModel : BaseItemViewModel
{
    public NoItemsTodayViewModel() : base(null)
    {
    }
}
