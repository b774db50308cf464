/*
 * A stack layout with a heading that shows or hides a body section by animating the body's
 * HeightRequest. On size allocation it records the body's natural height once and then collapses
 * the body to zero, so it starts closed. Each click animates between zero and that recorded height
 * and rotates the arrow image, while a flag ignores clicks until the running animation finishes.
 * Expanding is raised before an expansion with the target height and duration, and Expanded is
 * raised after it.
 */
using static System.Math;
namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CollapsibleView : StackLayout
{
	/// <summary>
	/// Natural body height, captured on the first size allocation that finds it non-zero; it stays
	/// zero until then.
	/// </summary>
	double bodyHeight;
	const uint animationTime = 200;

	public event System.Action<Element, double, uint> Expanding;
	public event System.Action<Element> Expanded;

	public string Heading
	{
		set => HeadingLabel.Text = value;
		get => HeadingLabel.Text;
	}

	public View Body
	{
		set => BodyInternal.Content = value;
		get => BodyInternal.Content;
	}

	bool isAnimating = false;

	public CollapsibleView()
	{
		InitializeComponent();
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// The inner layout takes on whatever horizontal options this view was given, on every
		// allocation.
		InnerStackLayout.HorizontalOptions = this.HorizontalOptions;

		InitHeight();
	}

	async Task InitHeight()
	{
		// Runs only until a non-zero height is captured, so an empty or unmeasured body is retried
		// on later allocations.
		if (bodyHeight <= double.Epsilon)
		{
			bodyHeight = BodyInternal.Height;
			await Task.Delay(1);
			// Setting the request to zero after the short delay leaves the body collapsed while
			// bodyHeight keeps the measured value.
			BodyInternal.HeightRequest = 0;
		}
	}

	void Collapse_Clicked(object sender, System.EventArgs e)
	{
		if (isAnimating)
		{
			return;
		}
		// Cleared only in the animation finished callbacks, so clicks during a 200 ms animation do
		// nothing.
		isAnimating = true;
		// Direction comes from the rendered height: any height above zero collapses, zero expands.
		if(BodyInternal.Height > double.Epsilon)
		{
			AnimateCollapse();
		}
		else
		{
			AnimateExpand();
		}
	}

	void AnimateCollapse()
	{
		new Microsoft.Maui.Controls.Animation(height => BodyInternal.HeightRequest = height, bodyHeight, 0).Commit(this, "CollapsibleItemAnimation", 16, animationTime, Microsoft.Maui.Easing.SinOut,
		(d, b) =>
		{
			BodyInternal.HeightRequest = 0;
			isAnimating = false;
		});

		ArrowImage.RotateTo(0, 100);
	}

	void AnimateExpand()
	{
		// Handlers receive the body, the height it will reach and the duration.
		Expanding?.Invoke(BodyInternal, bodyHeight, animationTime);
		BodyInternal.HeightRequest = 0;
		new Microsoft.Maui.Controls.Animation( height => BodyInternal.HeightRequest = height, 0, bodyHeight).Commit(this, "CollapsibleItemAnimation", 16, animationTime, Microsoft.Maui.Easing.SinOut,
		(d, b) =>
		{
			Expanded?.Invoke(BodyInternal);
			isAnimating = false;
		});
		
		ArrowImage.RotateTo(90, 100);
	}
}
