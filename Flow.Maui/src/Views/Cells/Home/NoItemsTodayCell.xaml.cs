/*
 * Code-behind for a content view whose layout is defined in XAML.
 */
namespace Flow.Maui.Views.Cells.Home;

public partial class NoItemsTodayCell : ContentView
{
    /// <summary>
    /// InitializeComponent builds the XAML-declared content; without it the view is empty.
    /// </summary>
    public NoItemsTodayCell()
        => InitializeComponent();
}
