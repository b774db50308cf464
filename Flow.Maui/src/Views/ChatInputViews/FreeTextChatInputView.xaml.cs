/*
 * A chat input that lets the user type free text. The send button tracks whether any text is
 * present, and the view reports its needed height when a message is set and when the text box
 * resizes while input is enabled. Sending wraps the text in a response model, then clears and
 * disables the input. It also zeroes the height, notifies the base view and detaches both text
 * handlers.
 */
using Flow.Maui.Models;

namespace Flow.Maui.Views.ChatInputViews;

public partial class FreeTextChatInputView : BaseChatInputView
{
    private bool enabled;
    private const int ExtraHeight = 10; // extra height for margins on top

    public override bool IsInputEnabled
    {
        get => enabled;
        set
        {
            enabled = value;
            TextInput.IsEnabled = value;
        }
    }

    public FreeTextChatInputView()
    {
        InitializeComponent();
        TextInput.SizeChanged += OnTextInputOnSizeChanged;
        TextInput.TextChanged += OnTextInputOnTextChanged;
        SendButton.IsEnabled = false;
    }

    private double CalcNeededHeight()
    {
        var buttonHeight = SendButton.HeightRequest + SendButton.Margin.Bottom + SendButton.Margin.Top;
        var textHeight = TextInput.Height + TextInput.Margin.Bottom + TextInput.Margin.Top;
        // For example, a 44 button with 4 top and bottom margins (52) beside a 40 text box gives
        // 52 + 10 = 62.
        return Math.Max(buttonHeight, textHeight) + ExtraHeight;
    }

    private void OnTextInputOnTextChanged(object? sender, TextChangedEventArgs args)
    {
        SendButton.IsEnabled = TextInput.Text.Length > 0;
    }

    private void OnTextInputOnSizeChanged(object? sender, EventArgs args)
    {
        // Skipped while disabled, so the zero height set on sending is not overwritten by a later
        // resize.
        if (IsInputEnabled)
        {
            NeededHeight = CalcNeededHeight();
        }
    }

    private void SendButton_Clicked(object? sender, EventArgs e)
    {
        // Rejects whitespace-only text and a second click after input was disabled.
        if (!IsInputEnabled || string.IsNullOrWhiteSpace(TextInput.Text)) return;
        
        IsInputEnabled = false;
        NeededHeight = 0;
        var responseValue = new FreeTextResponseValueModel
        {
            FreeText = TextInput.Text
        };
        // Cleared only after the text has been copied into the response model.
        TextInput.Text = string.Empty;
        NotifyOptionSelected(null, responseValue);
        TextInput.TextChanged -= OnTextInputOnTextChanged;
        TextInput.SizeChanged -= OnTextInputOnSizeChanged;
    }

    protected override void OnMessageSet()
    {
        NeededHeight = CalcNeededHeight();
    }

    public override void OnAppeared()
    {
        base.OnAppeared();
        TextInput.KeepFocus = true;
        TextInput.Focus();
    }
    
    public override void OnDisappearing()
    {
        base.OnDisappearing();
        TextInput.KeepFocus = false;
        TextInput.Unfocus();
    }
}
