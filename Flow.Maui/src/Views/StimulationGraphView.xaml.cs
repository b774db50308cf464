/*
 * Code-behind for a XAML view that, once bound to an initialized TreatmentProgressViewModel, gives
 * the StimulationPlot element that view model's StimulationPlot as its binding context.
 */
using Flow.Maui.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationGraphView
{
    public StimulationGraphView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // A null, uninitialized or differently typed context leaves StimulationPlot's binding
        // context as it was.
        if (BindingContext is not TreatmentProgressViewModel { IsInitialized: true } viewModel) return;
        StimulationPlot.BindingContext = viewModel.StimulationPlot;
    }
}
