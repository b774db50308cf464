// Stand-in for the CardsView.Maui package (assembly PanCardView; not served here): a carousel that
// shows the item at SelectedIndex through ItemTemplate. Other child views (e.g. its indicators)
// are laid over the item.
using System.Collections;

namespace PanCardView;

/// <summary>
/// Keeps a single item view built from ItemTemplate, put first in Children so indicators lie over
/// it, and rebinds it to the selected item whenever the items, the index or the template change;
/// there are no swipe gestures or card animations, so the shown item moves only when SelectedIndex
/// is set.
/// </summary>
public class CarouselView : AbsoluteLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselView),
            propertyChanged: (b, _, _) => ((CarouselView)b).Refresh());

    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            coerceValue: (b, value) => ((CarouselView)b).Coerce((int)value),
            propertyChanged: (b, _, _) => ((CarouselView)b).Refresh());

    public static readonly BindableProperty IsCyclicalProperty =
        BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CarouselView), true);

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselView),
            propertyChanged: (b, _, _) => ((CarouselView)b).RecreateItemView());

    View? itemView;

    public IList? ItemsSource
    {
        get => (IList?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    /// <summary>Whether moving past the last item comes back to the first (and back).</summary>
    public bool IsCyclical
    {
        get => (bool)GetValue(IsCyclicalProperty);
        set => SetValue(IsCyclicalProperty, value);
    }

    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    int Coerce(int index)
    {
        var count = ItemsSource?.Count ?? 0;
        if (count == 0)
            return index;
        return IsCyclical ? (index % count + count) % count : Math.Clamp(index, 0, count - 1);
    }

    void RecreateItemView()
    {
        if (itemView != null)
            Children.Remove(itemView);
        itemView = null;
        Refresh();
    }

    void Refresh()
    {
        var items = ItemsSource;
        if (ItemTemplate == null || items == null || items.Count == 0)
        {
            if (itemView != null)
                itemView.IsVisible = false;
            return;
        }
        SelectedIndex = Coerce(SelectedIndex);
        if (itemView == null)
        {
            itemView = (View)ItemTemplate.CreateContent();
            SetLayoutBounds((BindableObject)itemView, new Rect(0, 0, 1, 1));
            SetLayoutFlags((BindableObject)itemView, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
            Children.Insert(0, itemView);
        }
        itemView.BindingContext = items[SelectedIndex];
        itemView.IsVisible = true;
    }
}
