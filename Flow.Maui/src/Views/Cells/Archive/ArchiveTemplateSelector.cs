using Flow.Maui.ViewModels;
using Flow.Maui.Views.Cells.Home;

namespace Flow.Maui.Views.Cells.Archive;

/// <summary>
/// Picks the cell of the archive's session list: skeletons while loading, then the small session
/// card.
/// </summary>
public class ArchiveTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate placeholderTemplate = new(() => new SmallItemCellPlaceholder { Margin = new Thickness(20, 5) });
    private readonly DataTemplate sessionTemplate = new(typeof(SmallArchiveItemCell));

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
        item is ItemPlaceholderViewModel ? placeholderTemplate : sessionTemplate;
}
