namespace Flow.Maui.Views;

/// <summary>
/// A round, numbered answer box. Its content is a button whose Parent is this box; a tap raises
/// CheckedChanged with that button as sender. The owner decides what is checked and sets IsChecked,
/// which fills the box.
/// </summary>
public class CheckBox : ContentView
{
    private const int Size = 44;

    private readonly Button button;
    private bool isChecked;

    public event EventHandler? CheckedChanged;

    public string Text
    {
        get => button.Text;
        set => button.Text = value;
    }

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            isChecked = value;
            UpdateAppearance();
        }
    }

    public CheckBox()
    {
        button = new Button
        {
            WidthRequest = Size,
            HeightRequest = Size,
            CornerRadius = Size / 2,
            Padding = 0,
            BorderWidth = 1,
            FontSize = 16
        };
        button.Clicked += (sender, e) => CheckedChanged?.Invoke(sender, e);
        Content = button;
        UpdateAppearance();
    }

    private void UpdateAppearance()
    {
        var dark = (Color)Application.Current!.Resources["FlowDefaultDarkTextColor"];
        var active = (Color)Application.Current!.Resources["ActiveCheckBox"];

        button.BackgroundColor = IsChecked ? active : Colors.Transparent;
        button.BorderColor = IsChecked ? active : dark;
        button.TextColor = IsChecked ? Colors.White : dark;
    }
}
