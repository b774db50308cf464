using Flow.Maui.ViewModels;

namespace Flow.Maui.Views.Cells.Home;

/// <summary>
/// A dashboard card with an image, a text and a button; the button clicks the card.
/// </summary>
public partial class LargeItemCell : ContentView
{
    public LargeItemCell()
    {
        InitializeComponent();
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        (BindingContext as BaseItemViewModel)?.ClickedCommand.Execute(null);
    }
}
