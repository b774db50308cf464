/*
 * Code-behind that builds the small archive cell from its XAML layout.
 */
using Flow.Maui.Views.Cells.Home;

namespace Flow.Maui.Views.Cells.Archive;

public partial class SmallArchiveItemCell : ContentView
{
	public SmallArchiveItemCell()
	{
		InitializeComponent();
	}
}
