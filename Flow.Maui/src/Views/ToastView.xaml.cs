/*
 * Code-behind for a banner whose Text property reads and writes the label declared in its markup.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ToastView : RoundedBorderFrame
{
    public string Text
    {
        get => TextLabel.Text;
        set => TextLabel.Text = value;
    }

    public ToastView()
    {
        // Creates TextLabel from the markup; Text fails until this has run.
        InitializeComponent();
    }
}
