/*
 * Dashboard activation progress card, picked for ActivationProgressViewModel items.
 */
namespace Flow.Maui.Views.Cells.Home;

public partial class ActivationProgressCell : ContentView
{
    public ActivationProgressCell()
    {
        InitializeComponent();
    }
}
