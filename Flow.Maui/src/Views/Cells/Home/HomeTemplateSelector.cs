using Flow.Maui.ViewModels;

namespace Flow.Maui.Views.Cells.Home;

/// <summary>
/// Picks the dashboard cell for a card: skeletons while loading, the "no items today" note, the
/// activation progress card, a large card for cards with a button (shop, long-term use, find a
/// clinician), and the small card for every other item.
/// </summary>
public class HomeTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate placeholderTemplate = new(typeof(SmallItemCellPlaceholder));
    private readonly DataTemplate noItemsTodayTemplate = new(typeof(NoItemsTodayCell));
    private readonly DataTemplate activationProgressTemplate = new(typeof(ActivationProgressCell));
    private readonly DataTemplate largeItemTemplate = new(typeof(LargeItemCell));
    private readonly DataTemplate smallItemTemplate = new(typeof(SmallItemCell));

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
    {
        ItemPlaceholderViewModel => placeholderTemplate,
        NoItemsTodayViewModel => noItemsTodayTemplate,
        ActivationProgressViewModel => activationProgressTemplate,
        BaseItemViewModel { ButtonText.Length: > 0 } => largeItemTemplate,
        _ => smallItemTemplate
    };
}
