namespace Flow.Maui.Views;

/// <summary>
/// A list of "•" rows, each bullet and text styled by one label style from the application
/// resources. The spacing given with a style is the gap between bullet and text; RowSpacing stays
/// the gap between rows.
/// </summary>
public class BulletList : Grid
{
    public BulletList()
    {
        ColumnSpacing = 10;
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
    }

    public void SetElements(List<string> items)
    {
        SetStyleAndElements(items, "TextLabelBlack", ColumnSpacing);
    }

    public void SetStyleAndElements(List<string> items, string styleKey, double spacing)
    {
        var style = (Style)Application.Current!.Resources[styleKey];

        Children.Clear();
        RowDefinitions.Clear();
        ColumnSpacing = spacing;

        for (int row = 0; row < items.Count; row++)
        {
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            this.Add(new Label { Text = "•", Style = style }, 0, row);
            this.Add(new Label { Text = items[row], Style = style }, 1, row);
        }
    }
}
