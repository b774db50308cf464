/*
 * Wraps a MAUI button in a frame so that a caption, an optional icon and a spinner sit centred in
 * one absolute layout. It drives the frame's background and the inner button's text colour through
 * press, release and click. Bindable properties copy their new values straight into the inner
 * button or the frame. A press paints the pressed colours, and a release restores the normal ones
 * unless an emphasised click, started from the click handler, is still holding them for half a
 * second. Showing the spinner saves and clears the caption and disables the control, and hiding it
 * restores both.
 */
using Microsoft.Maui.Layouts;

namespace Flow.Maui.Views;

public partial class LargeButton : Frame
{
    #region Default Colors

    /// <summary>
    /// Read once, when the type is first used, from the running application's resources, so these
    /// keys must exist before any LargeButton is created; a missing key fails at this point.
    /// </summary>
    private static readonly Color DefaultBackgroundColor = (Color)Application.Current!.Resources["LargeButtonBackgroundColor"];
    private static readonly Color DefaultDisabledBackgroundColor = (Color)Application.Current!.Resources["LargeButtonDisabledBackgroundColor"];
    private static readonly Color ActivityIndicatorColor = (Color)Application.Current!.Resources["FlowBlueLightColor"];
    /// <summary>
    /// Width and height in device-independent units for the spinner's layout bounds.
    /// </summary>
    private static readonly int ActivityIndicatorSize = 30;


    #endregion

    #region Bindable Properties
    
    public string Text
    {
        get => GetValue(TextProperty)?.ToString() ?? "";
        set => SetValue(TextProperty, value);
    }
    /// <summary>
    /// Every change is copied onto the inner button by TitleTextPropertyChanged, because the inner
    /// button is what actually draws the caption.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text), typeof(string), typeof(LargeButton), string.Empty, 
        BindingMode.TwoWay, propertyChanged: TitleTextPropertyChanged
    );
    
    public bool IsSendButton
    {
        get => (bool)GetValue(IsSendButtonProperty);
        set => SetValue(IsSendButtonProperty, value);
    }
    private static readonly BindableProperty IsSendButtonProperty = BindableProperty.Create(
        nameof(IsSendButton), typeof(bool), typeof(LargeButton), false,
        BindingMode.TwoWay, propertyChanged: IsSendButtonPropertyChanged
    );
    private static void TitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var b = (LargeButton)bindable;
        b.InnerButton.Text = newValue?.ToString();
    }
    
    private Image sendIcon;

    private static void IsSendButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var b = (LargeButton)bindable;
        // Only a change to true does anything: it adds the icon once.
        if (newValue.Equals(true) && b.sendIcon == null)
        {
            var img = new Image
            {
                Source = "send_icon.png",
                Opacity = 1,
                Margin = 3
            };
            
            // Only the position flags are proportional, so (.5, .5) centres the icon and 30 by 30
            // is a fixed size.
            AbsoluteLayout.SetLayoutBounds(img, new Rect(.5, .5, 30, 30));
            AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);
            
            // Inserted at index 0 so it is drawn beneath the transparent inner button, which fills
            // the layout.
            b.InnerAbsoluteLayout.Children.Insert(0, img);
            b.sendIcon = img;
        }
    }

    
    // This is the property for the extra large button. It changes the size of the button to be larger.
    public bool IsExtraLarge
    {
        get => (bool)GetValue(IsExtraLargeProperty);
        set => SetValue(IsExtraLargeProperty, value);
    }
    private static readonly BindableProperty IsExtraLargeProperty = BindableProperty.Create(
        nameof(IsExtraLarge), typeof(bool), typeof(LargeButton), false,
        BindingMode.TwoWay, propertyChanged: IsExtraLargePropertyChanged
    );
    private static void IsExtraLargePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var b = (LargeButton)bindable;
        // Only a change to true applies the taller height, corner and font; otherwise the markup
        // height of 40 stays.
        if (newValue.Equals(true))
        {
            b.HeightRequest = 46;
            b.CornerRadius = 25;
            b.InnerButton.FontSize = 16;
        }
    }


    #endregion

    #region Emphasized Button

    // This is the property that allows us to emphasize the button press.
    public bool EmphasizeButtonClick { get; set; }
    /// <summary>
    /// Defaults to true, so taps are throttled unless a caller turns this off.
    /// </summary>
    public bool PreventDoubleClicking
    {
        get => (bool)GetValue(PreventDoubleClickingProperty);
        set => SetValue(PreventDoubleClickingProperty, value);
    }
    private static readonly BindableProperty PreventDoubleClickingProperty = 
      BindableProperty.Create(
          nameof(PreventDoubleClicking), typeof(bool), typeof(LargeButton), true,
          BindingMode.TwoWay, propertyChanged: PreventDoubleClickingChanged
      );

    /// <summary>
    /// True during the half-second lock after a click; InnerButton_Clicked drops clicks while it is
    /// set.
    /// </summary>
    private bool IsButtonClicked { get; set; }
    private static void PreventDoubleClickingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var b = (LargeButton)bindable;
        b.PreventDoubleClicking = (bool)newValue;
    }


    #endregion

    #region State

    /// <summary>
    /// Used by IsEnabled when disabling; changing it does not repaint a control that is already
    /// disabled.
    /// </summary>
    public Color DisabledBackgroundColor = DefaultDisabledBackgroundColor;

    /// <summary>
    /// Declared with new, so code that sets IsEnabled through a base-type reference reaches the
    /// base property and skips the inner button and background updates below.
    /// </summary>
    public new bool IsEnabled
    {
        get => base.IsEnabled;
        set
        {
            base.IsEnabled = value;
            InnerButton.IsEnabled = value;
            BackgroundColor = value ? NormalBackgroundColor : DisabledBackgroundColor;
        }
    }


    #endregion
    #region Activity Indicator

    /// <summary>
    /// The caption kept while the spinner replaces it; null until the spinner is first shown.
    /// </summary>
    private string savedText;

    public ActivityIndicator ActivityIndicator { get; private set; }
    /// <summary>
    /// Setting true creates the spinner once; setting false never removes it.
    /// </summary>
    public bool HasActivityIndicator
    {
        get => ActivityIndicator != null;
        set
        {
            if (value && ActivityIndicator == null)
            {
                SetupActivityIndicator();
            }
        }
    }
    public bool IsActivityIndicatorVisible
    {
        get => ActivityIndicator != null && ActivityIndicator.IsRunning;
        set
        {
            // If we set the activity indicator to visible, but we don't have one, then we set it up.
            if (value)
            {
                HasActivityIndicator = true;
   
                if (!IsActivityIndicatorVisible)
                {
                    savedText = Text;
                }
                Text = "";
                // Going through IsEnabled also switches the background to the disabled colour.
                IsEnabled = false;
                if (ActivityIndicator != null)
                {
                    ActivityIndicator.IsRunning = true;
                    ActivityIndicator.IsVisible = true;
                }
            }
            else // If we set the activity indicator to not visible, we set it to not be visible.
            {
                if (savedText != null)
                {
                    Text = savedText;
                }
                // Hiding always re-enables the control, even if it was disabled before the spinner
                // was shown.
                IsEnabled = true;
                if (ActivityIndicator != null)
                {
                    ActivityIndicator.IsRunning = false;
                    ActivityIndicator.IsVisible = false;
                }
            }
        }
    }


    #endregion

    #region Colors

    private Color pressedBackgroundColor;
    private Color normalBackgroundColor;
    private Color pressedTextColor;
    private Color normalTextColor;
    /// <summary>
    /// A pressed background is the normal one with its luminosity lowered by 0.05, unless
    /// PressedBackgroundColor was set.
    /// </summary>
    private float pressedLuminosityChange = -0.05f;
    private float pressedTransparentAlpha = 0.15f;

    public Color NormalBackgroundColor
    {
        get => normalBackgroundColor;
        set
        {
            normalBackgroundColor = value;
            // While disabled, the new colour is only stored; it is painted once IsEnabled becomes
            // true.
            if (IsEnabled)
            {
                BackgroundColor = normalBackgroundColor;
            }
        }
    }

    public Color PressedBackgroundColor
    {
        get
        {
            if (pressedBackgroundColor != null)
            {
                return pressedBackgroundColor;
            } 
            var retVal = NormalBackgroundColor.AddLuminosity(pressedLuminosityChange);
            // Example: a normal colour with alpha 0 would stay invisible after darkening, so it
            // gets alpha 0.15 instead; an alpha of 0.06 or more is kept.
            if (NormalBackgroundColor.Alpha <= .05)
            {
                retVal = retVal.WithAlpha(pressedTransparentAlpha);
            }
            return retVal;

        }
        set => pressedBackgroundColor = value;
    }

    public Color TextColor
    {
        get => InnerButton.TextColor;
        set
        {
            InnerButton.TextColor = value;
            // Remembered so that release, ResetAppearance and the end of an emphasised click can
            // restore it after a pressed colour.
            normalTextColor = value;
        }
    }

    public Color PressedTextColor
    {
        // Falls back to the current text colour, so a press changes only the background unless a
        // pressed text colour is set.
        get => pressedTextColor != null ? pressedTextColor : TextColor;
        set => pressedTextColor = value;
    }


    #endregion
    #region Ctor, Behavior

    public LargeButton()
    {
        InitializeComponent();
        // Goes through the setter, which paints the frame because the control starts enabled,
        // replacing the background set in markup.
        NormalBackgroundColor = DefaultBackgroundColor;
    }

    /// <summary>
    /// Puts the normal background back whatever the enabled state, and restores the text colour
    /// only if TextColor was ever set.
    /// </summary>
    public void ResetAppearance()
    {
        BackgroundColor = NormalBackgroundColor;
        if (normalTextColor != null) 
        {
            InnerButton.TextColor = normalTextColor;
        }
    }
    
    protected override void LayoutChildren(double x, double y, double width, double height)
    {
        // A negative radius is replaced by 20 before each layout pass, so the frame always has
        // rounded corners.
        if (CornerRadius < 0) CornerRadius = 20;
        base.LayoutChildren(x, y, width, height);
    }
    #endregion
    #region Events
    /// <summary>
    /// Raised with the inner button as sender, because the handlers pass their sender straight
    /// through.
    /// </summary>
    public new event EventHandler Clicked;
    public new event EventHandler Released;
    public new event EventHandler Pressed;
    /// <summary>
    /// Example with throttling on: a click at 0 ms raises Clicked and sets the lock, a second click
    /// at 300 ms is dropped, and a click at 600 ms raises Clicked again.
    /// </summary>
    private async void InnerButton_Clicked(object sender, EventArgs e)
    {
        if (!PreventDoubleClicking)
        {
            HandleEmphasizedButtonClick();
            Clicked?.Invoke(sender, e);
            return;
        }
        
        // Check if the button has already been clicked
        if (!IsButtonClicked)
        {
            // If not, set the flag and handle the button click
            IsButtonClicked = true;
            HandleEmphasizedButtonClick();
            Clicked?.Invoke(sender, e);
 
            // wait half a second, then allow clicking again
            await Task.Delay(500);
                            
            // Runs after the delay and releases the lock for the next click.
            IsButtonClicked = false;
        }
    }
    
    private bool emphasizedClickInProgress = false;

    /// <summary>
    /// Holds the pressed colours for half a second after a click and then restores the normal ones;
    /// emphasizedClickInProgress tells InnerButton_Released not to restore them sooner.
    /// </summary>
    private async Task HandleEmphasizedButtonClick()
    {
        if (!EmphasizeButtonClick) return;

        emphasizedClickInProgress = true;  // Set the flag

        // Show the pressed state colors
        BackgroundColor = PressedBackgroundColor;
        InnerButton.TextColor = PressedTextColor;
   
        await Task.Delay(500);
        // Start reverting after the delay
        emphasizedClickInProgress = false;  // Reset the flag
        BackgroundColor = NormalBackgroundColor;
        InnerButton.TextColor = normalTextColor;
        
    }

    
    private void InnerButton_Pressed(object sender, EventArgs e)
    {

        // The pressed colours are applied at once on touch down, whether or not the click is
        // emphasised.
        BackgroundColor = PressedBackgroundColor;
        if (PressedTextColor != null) InnerButton.TextColor = PressedTextColor;

        Pressed?.Invoke(sender, e); // Invoke earlier here to avoid animation stutter from activity indicator
    }
    
    private async void InnerButton_Released(object sender, EventArgs e)
    {
        Released?.Invoke(sender, e); // Invoke earlier here to avoid animation stutter from activity indicator

        if (EmphasizeButtonClick)
        {
            // The 100 ms wait lets a click raised around the release start the emphasised hold; if
            // it has, the colours are left for HandleEmphasizedButtonClick to restore.
            await Task.Delay(100);
            if (emphasizedClickInProgress) return;
        }

        BackgroundColor = NormalBackgroundColor;
        if (normalTextColor != null) InnerButton.TextColor = normalTextColor;
    }
    #endregion
    #region Misc Methods

    private void SetupActivityIndicator()
    {
        // Created stopped and hidden with a fixed size, and added last so it is drawn above the
        // inner button.
        ActivityIndicator = new ActivityIndicator
        {
            IsRunning = false,
            IsVisible = false,
            Color = ActivityIndicatorColor
        };
        
        AbsoluteLayout.SetLayoutBounds(ActivityIndicator, new Rect(.5, .5, ActivityIndicatorSize, ActivityIndicatorSize));
        AbsoluteLayout.SetLayoutFlags(ActivityIndicator, AbsoluteLayoutFlags.PositionProportional);
        
        InnerAbsoluteLayout.Children.Add(ActivityIndicator); 
    }


    #endregion
}

/// <summary>
/// Adds nothing to Button; the markup uses this type for the inner button.
/// </summary>
public class LargeButtonInnerButton : Button { }
