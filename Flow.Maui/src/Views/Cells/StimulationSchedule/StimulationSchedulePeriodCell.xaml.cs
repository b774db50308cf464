/*
 * Cell view for a stimulation schedule period, laid out in XAML.
 */
namespace Flow.Maui.Views.Cells.StimulationSchedule;

public partial class StimulationSchedulePeriodCell : ContentView
{
    public StimulationSchedulePeriodCell()
    {
        InitializeComponent();
    }
}
