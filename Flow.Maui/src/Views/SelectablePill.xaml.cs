/*
 * A pill-shaped filter toggle for the MADRS chart. It shows its label and, while selected, fills
 * with its colour and shows light text. A tap does not change the pill itself: it asks the
 * MadrsFiltersViewModel it inherits as binding context to toggle its filter, and the bound
 * IsSelected flag brings the new state back.
 */
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views;

public partial class SelectablePill : Frame
{
    public static readonly BindableProperty LabelProperty = BindableProperty.Create(
        nameof(Label), typeof(string), typeof(SelectablePill), "",
        propertyChanged: (bindable, _, newValue) => ((SelectablePill)bindable).PillLabel.Text = (string)newValue);

    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
        nameof(IsSelected), typeof(bool), typeof(SelectablePill), false,
        propertyChanged: (bindable, _, _) => ((SelectablePill)bindable).UpdateAppearance());

    public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
        nameof(SelectedBackgroundColor), typeof(Color), typeof(SelectablePill), Colors.Black,
        propertyChanged: (bindable, _, _) => ((SelectablePill)bindable).UpdateAppearance());

    public static readonly BindableProperty FilterProperty = BindableProperty.Create(
        nameof(Filter), typeof(MadrsFiltersViewModel.Filter), typeof(SelectablePill), MadrsFiltersViewModel.Filter.Total);

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public Color SelectedBackgroundColor
    {
        get => (Color)GetValue(SelectedBackgroundColorProperty);
        set => SetValue(SelectedBackgroundColorProperty, value);
    }

    public MadrsFiltersViewModel.Filter Filter
    {
        get => (MadrsFiltersViewModel.Filter)GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }

    public SelectablePill()
    {
        InitializeComponent();
    }

    private void Pill_Tapped(object sender, EventArgs e)
    {
        (BindingContext as MadrsFiltersViewModel)?.ToggleFilterCommand.Execute(Filter);
    }

    private void UpdateAppearance()
    {
        Pill.BackgroundColor = IsSelected ? SelectedBackgroundColor : Colors.White;
        Pill.BorderColor = IsSelected ? SelectedBackgroundColor : (Color)Application.Current!.Resources["PillBorderColor"];
        PillLabel.TextColor = IsSelected ? Colors.White : Colors.Black;
    }
}
