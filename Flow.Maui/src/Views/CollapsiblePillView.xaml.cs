/*
 * Shows a heading pill that folds a body view open and shut by animating the body's HeightRequest.
 * On first sizing, the body's natural height is recorded and the body is then set to zero height,
 * so the control starts collapsed. Each click chooses collapse or expand from the body's current
 * rendered height. An isAnimating flag drops clicks until the running animation's finish callback
 * clears it.
 */
using Microsoft.Maui.Controls.Shapes;

using Microsoft.Maui.Graphics;

namespace Flow.Maui.Views;

public partial class CollapsiblePillView : StackLayout
{
    /// <summary>
    /// Natural height of the body, captured once; zero means not yet measured.
    /// </summary>
    private double bodyHeight;
    private const uint animationTime = 200;

    /// <summary>
    /// Raised before the grow animation starts, with the body, its target height and the duration
    /// in milliseconds.
    /// </summary>
    public event Action<Element, double, uint> Expanding;

    public event Action<Element> Expanded;

    public string Heading
    {
        get => this.HeadingLabel.Text;
        set => this.HeadingLabel.Text = value;
    }

    public View Body
    {
        get => BodyInternal.Content;
        set => BodyInternal.Content = value;
    }

    public CollapsiblePillView()
    {
        InitializeComponent();
    }

    private bool isAnimating = false;

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Runs on every size pass, but InitHeight acts only until a height has been captured.
        this.InitHeight();
    }

    private async Task InitHeight()
    {
        // A body measured at zero height leaves bodyHeight at zero, so the capture repeats on the
        // next size pass.
        if (this.bodyHeight <= double.Epsilon)
        {
            this.bodyHeight = this.BodyInternal.Height;
            await Task.Delay(1);
            this.BodyInternal.HeightRequest = 0;
        }
    }

    private void Collapse_Clicked(object sender, EventArgs e)
    {
        if (this.isAnimating)
        {
            return;
        }

        this.isAnimating = true;

        // Any rendered height above epsilon counts as open, so a body that is only partly open
        // collapses.
        if (this.BodyInternal.Height > double.Epsilon)
        {
            this.AnimateCollapse();
        }
        else
        {
            this.AnimateExpand();
        }
    }

    private void AnimateCollapse()
    {
        var animation = new Microsoft.Maui.Controls.Animation(height => this.BodyInternal.HeightRequest = height,
                                      this.bodyHeight,
                                      0);
        // The animation steps every 16 ms for 200 ms with SinOut easing, and its finish callback
        // pins the height at zero and lets clicks through again.
        animation.Commit(this,
                         "CollapsibleItemAnimation",
                         16,
                         animationTime,
                         Easing.SinOut,
                         (d, b) => {
                             this.BodyInternal.HeightRequest = 0;
                             this.isAnimating = false;
                         },
                         () => false);
        this.PillArrowImage.RotateTo(0, 100);

        this.PillHeading.BackgroundColor = Colors.White;
        this.PillHeading.BorderColor = (Color)Application.Current.Resources["PillBorderColor"];
    }

    private void AnimateExpand()
    {
        this.Expanding?.Invoke(this.BodyInternal, this.bodyHeight, animationTime);

        // Resetting to zero makes the grow animation start from the fully closed state.
        this.BodyInternal.HeightRequest = 0;

        var animation = new Microsoft.Maui.Controls.Animation(height => this.BodyInternal.HeightRequest = height,
                                      0,
                                      this.bodyHeight);

        animation.Commit(this,
                         "CollapsibleItemAnimation",
                         16,
                         animationTime,
                         Easing.SinOut,
                         (d, b) => {
                             // Expanded is raised only after the animation has run to bodyHeight,
                             // before clicks are let through again.
                             this.Expanded?.Invoke(this.BodyInternal);
                             this.isAnimating = false;
                         },
                         () => false);

        this.PillArrowImage.RotateTo(-180, 100);

        this.PillHeading.BackgroundColor = (Color)Application.Current.Resources["DefaultBackgroundColorDark"];
        this.PillHeading.BorderColor = (Color)Application.Current.Resources["DefaultBackgroundColorDark"];
    }
}
