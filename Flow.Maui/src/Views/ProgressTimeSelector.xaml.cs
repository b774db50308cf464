namespace Flow.Maui.Views;

/// <summary>
/// The period buttons (1, 3, 6 months, all) over the progress charts, and the shown period with
/// buttons to move it back and forward. It binds the page's TreatmentProgressViewModel.
/// </summary>
public partial class ProgressTimeSelector : StackLayout
{
    public ProgressTimeSelector()
    {
        InitializeComponent();
    }
}
