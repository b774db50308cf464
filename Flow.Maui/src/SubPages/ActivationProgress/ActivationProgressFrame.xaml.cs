namespace Flow.Maui.SubPages.ActivationProgress;

/// <summary>
/// The activation progress card at the top of the activation progress pages; it binds the page's
/// ActivationProgressViewModel.
/// </summary>
public partial class ActivationProgressFrame : Frame
{
    public ActivationProgressFrame()
    {
        InitializeComponent();
    }
}
