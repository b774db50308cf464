/*
 * Code-behind for a MAUI view whose constructor loads its XAML layout.
 */
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views;

public partial class MadrsPlot : ContentView
{
    public MadrsPlot()
    {
        InitializeComponent();
    }

    TreatmentProgressViewModel viewModel = new TreatmentProgressViewModel();
}
