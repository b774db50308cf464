namespace Flow.Maui.Effects;

/// <summary>
/// Shrinks a label's font, between the MinFontSize and MaxFontSize set through
/// AutoFitFontSizeEffectParameters, until its text fits on one line. The measuring and shrinking
/// belong to a platform effect registered for it; without one the label keeps its font size.
/// </summary>
public class AutoFitFontSizeEffect : RoutingEffect
{
}

public static class AutoFitFontSizeEffectParameters
{
    public static readonly BindableProperty MaxFontSizeProperty =
        BindableProperty.CreateAttached("MaxFontSize", typeof(double), typeof(AutoFitFontSizeEffectParameters), 0.0);

    public static readonly BindableProperty MinFontSizeProperty =
        BindableProperty.CreateAttached("MinFontSize", typeof(double), typeof(AutoFitFontSizeEffectParameters), 0.0);

    public static double GetMaxFontSize(BindableObject view) => (double)view.GetValue(MaxFontSizeProperty);

    public static void SetMaxFontSize(BindableObject view, double value) => view.SetValue(MaxFontSizeProperty, value);

    public static double GetMinFontSize(BindableObject view) => (double)view.GetValue(MinFontSizeProperty);

    public static void SetMinFontSize(BindableObject view, double value) => view.SetValue(MinFontSizeProperty, value);
}
