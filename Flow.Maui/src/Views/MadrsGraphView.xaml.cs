/*
 * Passes parts of a treatment-progress view model to the section's child views, so the plot and
 * filters bind to their own sub-objects whenever the view's binding context changes.
 */
using Flow.Maui.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Flow.Maui.Localization;

namespace Flow.Maui.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MadrsGraphView : ContentView
    {
        public MadrsGraphView() => InitializeComponent();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Children are rebound only when the new context is an initialized view model;
            // otherwise they keep their previous context.
            if (BindingContext is TreatmentProgressViewModel vm && vm.IsInitialized)
            {
                Plot.BindingContext = vm.MadrsPlot;
                MadrsFilters.BindingContext = vm.MadrsPlot.Filters;
                ScoresDifference.BindingContext = vm;
            }
        }
    }
}
