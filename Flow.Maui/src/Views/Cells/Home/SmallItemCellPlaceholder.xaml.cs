/*
 * Code-behind for a content view whose content comes from its compiled XAML markup, adding no
 * behavior of its own.
 */
using Microsoft.Maui;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views.Cells.Home;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SmallItemCellPlaceholder : ContentView
{
	public SmallItemCellPlaceholder()
	{
		// Builds the view's XAML-defined children; without this call the view stays empty.
		InitializeComponent();
	}
}
