/*
 * Loads a shadowless, unpadded frame whose children clip to its rounded corners.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ToolbarCircle : Frame
{
    public ToolbarCircle()
    {
        InitializeComponent();
    }
}
