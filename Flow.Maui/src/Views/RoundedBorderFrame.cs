using Microsoft.Maui.Controls.Shapes;

namespace Flow.Maui.Views;

/// <summary>
/// The app's card: a white Border with corners rounded like the old Frame cards (radius 20) and a
/// thin light outline. Users set their own padding, colours and stroke where a card differs.
/// </summary>
public class RoundedBorderFrame : Border
{
    public RoundedBorderFrame()
    {
        StrokeShape = new RoundRectangle { CornerRadius = 20 };
        StrokeThickness = 1;
        Stroke = (Color)Application.Current!.Resources["LightGreyBorderColor"];
        BackgroundColor = Colors.White;
    }
}
