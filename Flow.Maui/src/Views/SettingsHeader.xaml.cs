/*
 * A ContentView whose Title simply reads and writes the text of its TitleLabel.
 */
namespace Flow.Maui.Views;

public partial class SettingsHeader : ContentView
{
    public SettingsHeader()
    {
        InitializeComponent();
    }

    public string? Title
    {
        get => TitleLabel.Text;
        set => TitleLabel.Text = value;
    }
}
