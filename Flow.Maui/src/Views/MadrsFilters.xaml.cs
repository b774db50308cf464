/*
 * Builds the filter pill row from markup that creates its own view model.
 */
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views
{
	public partial class MadrsFilters : StackLayout
	{
		public MadrsFilters()
		{
			// Creates the pills and binds each to its flag on that view model.
			InitializeComponent();
		}
	}
}
