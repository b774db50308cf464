/*
 * A MAUI content view whose XAML is compiled at build time; constructing it just loads that
 * markup.
 */
using Flow.Maui.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using System.Security.Cryptography;
using System.Timers;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationPlot : ContentView
{
    /// <summary>
    /// Each plot instance creates its own separate view model.
    /// </summary>
    TreatmentProgressViewModel viewModel = new TreatmentProgressViewModel();

    public StimulationPlot()
    {
        InitializeComponent();
    }
}
