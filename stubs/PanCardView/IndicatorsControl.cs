// Stand-in for the CardsView.Maui package (assembly PanCardView; not served here): a row of dots,
// one per item of the carousel it is placed in, the one at its SelectedIndex in the selected style.
// The dots are Frames, so the two indicator styles target Frame (or a base type of it).
namespace PanCardView.Controls;

public class IndicatorsControl : StackLayout
{
    public static readonly BindableProperty ToFadeDurationProperty =
        BindableProperty.Create(nameof(ToFadeDuration), typeof(int), typeof(IndicatorsControl), 0);

    public static readonly BindableProperty IsTapToNavigateEnabledProperty =
        BindableProperty.Create(nameof(IsTapToNavigateEnabled), typeof(bool), typeof(IndicatorsControl), true);

    public static readonly BindableProperty SelectedIndicatorStyleProperty =
        BindableProperty.Create(nameof(SelectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            propertyChanged: (b, _, _) => ((IndicatorsControl)b).Rebuild());

    public static readonly BindableProperty UnselectedIndicatorStyleProperty =
        BindableProperty.Create(nameof(UnselectedIndicatorStyle), typeof(Style), typeof(IndicatorsControl),
            propertyChanged: (b, _, _) => ((IndicatorsControl)b).Rebuild());

    CarouselView? carousel;

    public IndicatorsControl()
    {
        Orientation = StackOrientation.Horizontal;
        Spacing = 10;
        AbsoluteLayout.SetLayoutBounds(this, new Rect(0.5, 1, -1, -1));
        AbsoluteLayout.SetLayoutFlags(this, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional);
    }

    /// <summary>How long (ms) the dots take to fade out after a move; 0 keeps them shown. Nothing
    /// fades on this machine.</summary>
    public int ToFadeDuration
    {
        get => (int)GetValue(ToFadeDurationProperty);
        set => SetValue(ToFadeDurationProperty, value);
    }

    /// <summary>Whether tapping a dot moves the carousel to that item.</summary>
    public bool IsTapToNavigateEnabled
    {
        get => (bool)GetValue(IsTapToNavigateEnabledProperty);
        set => SetValue(IsTapToNavigateEnabledProperty, value);
    }

    public Style? SelectedIndicatorStyle
    {
        get => (Style?)GetValue(SelectedIndicatorStyleProperty);
        set => SetValue(SelectedIndicatorStyleProperty, value);
    }

    public Style? UnselectedIndicatorStyle
    {
        get => (Style?)GetValue(UnselectedIndicatorStyleProperty);
        set => SetValue(UnselectedIndicatorStyleProperty, value);
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (carousel != null)
            carousel.PropertyChanged -= Carousel_PropertyChanged;
        carousel = Parent as CarouselView;
        if (carousel != null)
            carousel.PropertyChanged += Carousel_PropertyChanged;
        Rebuild();
    }

    void Carousel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(CarouselView.SelectedIndex) or nameof(CarouselView.ItemsSource))
            Rebuild();
    }

    void Rebuild()
    {
        Children.Clear();
        if (carousel == null)
            return;
        var count = carousel.ItemsSource?.Count ?? 0;
        for (var i = 0; i < count; i++)
        {
            var index = i;
            var dot = new Frame { Style = index == carousel.SelectedIndex ? SelectedIndicatorStyle : UnselectedIndicatorStyle };
            if (IsTapToNavigateEnabled)
                dot.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => carousel.SelectedIndex = index) });
            Children.Add(dot);
        }
    }
}
