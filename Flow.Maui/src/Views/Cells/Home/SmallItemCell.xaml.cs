/*
 * Small item card, the fallback cell of the home and courses lists.
 */
namespace Flow.Maui.Views.Cells.Home;

public partial class SmallItemCell : ContentView
{
    public SmallItemCell()
    {
        InitializeComponent();
    }
}
