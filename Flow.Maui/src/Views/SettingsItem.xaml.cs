/*
 * A settings row that passes Header, Description and ShowCaret straight through to its named child
 * controls, and re-raises taps as a parameterless Tapped event.
 */
namespace Flow.Maui.Views;

public partial class SettingsItem : Grid
{
    public SettingsItem()
    {
        InitializeComponent();
    }

    public event Action? Tapped;

    public string? Header
    {
        get => HeaderLabel.Text;
        set => HeaderLabel.Text = value;
    }

    public string? Description
    {
        get => DescriptionLabel.Text;
        set => DescriptionLabel.Text = value;
    }

    public bool ShowCaret
    {
        get => CaretImage.IsVisible;
        set => CaretImage.IsVisible = value;
    }

    /// <summary>
    /// Forwards the tap without sender or args; with no subscribers, nothing happens.
    /// </summary>
    void Item_Tapped(object sender, EventArgs e)
    {
        Tapped?.Invoke();
    }
}
