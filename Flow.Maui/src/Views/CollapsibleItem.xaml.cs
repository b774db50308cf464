/*
 * A Grid that shows or hides its Body when tapped and turns the arrow to 90 degrees when open, 0
 * when closed. On expand it measures Body, raises Expanding with that height and a 200 ms
 * duration, then shows Body and raises Expanded.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui;
using System;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CollapsibleItem : Grid
{
    #region private members
    private double bodyHeight;
    private const uint animationTime = 200;
    #endregion

    #region events
    /// <summary>
    /// Raised before Body becomes visible, so listeners can make room for it.
    /// </summary>
    public event Action<Element, double, uint> Expanding;
    public event Action<Element> Expanded;
    public event Action<Element> Body2Clicked;
    #endregion

    #region properties
    public string Heading
    {
        get => HeadingLabel.Text;
        set => HeadingLabel.Text = value;
    }

    public string Body1
    {
        get => BodyLabel1.Text;
        set => BodyLabel1.Text = value;
    }

    public string Body2
    {
        get => BodyLabel2.Text;
        set
        {
            BodyLabel2.Text = value;
            // Setting any text, even empty, makes the second line visible.
            BodyLabel2.IsVisible = true;
        }
    }

    public bool IsBody2Clickable
    {
        // Clickability is kept only as the underline, so restyling the label changes it.
        get => BodyLabel2.TextDecorations == TextDecorations.Underline;
        set => BodyLabel2.TextDecorations = value ? TextDecorations.Underline : TextDecorations.None;
    }
    #endregion

    public CollapsibleItem()
    {
        InitializeComponent();
        Body.IsVisible = false;
    }
    private bool isAnimating = false;
    void Collapse_Clicked(object sender, EventArgs e)
    {
        // Body's visibility is the only expanded state.
        if (Body.IsVisible)
        {
            AnimateCollapse();
        }
        else
        {
            AnimateExpand();
        }
    }
    private void AnimateCollapse()
    {
        Body.IsVisible = false;
        ArrowImage.RotateTo(0, 100);
    }

    private void AnimateExpand()
    {
        // An unbounded height gives Body's full desired height at the item's current width.
        bodyHeight = ((IView)Body).Measure(Width, double.PositiveInfinity).Height;
        Expanding?.Invoke(Body, bodyHeight, animationTime);
        Body.IsVisible = true;
        Expanded?.Invoke(Body);
        ArrowImage.RotateTo(90, 100);
    }

    void BodyLabel2_Tapped(object sender, EventArgs e)
    {
        if (IsBody2Clickable)
        {
            Body2Clicked?.Invoke(BodyLabel2);
        }
        else
        {
            // An unclickable second line toggles the item like the header.
            Collapse_Clicked(sender,e);
        }
        
    }
}
