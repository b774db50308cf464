/*
 * Sub-page transition styles; None is the default value (0).
 */
namespace Flow.Maui.Views;

public enum SubPageTransition
{
    None,
    Fade,
    SlideHorizontal,
    SlideVertical,
}
