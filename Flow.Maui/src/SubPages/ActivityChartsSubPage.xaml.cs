using System.ComponentModel;
using System.Windows.Input;
using Flow.Maui.Localization;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages;

/// <summary>
/// The activity chart diary: one day of hourly entries, each with a text and a depression and a
/// mastery score, kept per day in the local database. The shown day is saved when the page goes.
/// </summary>
public partial class ActivityChartsSubPage : BaseSubPage
{
    readonly ActivityChartsCollectionViewModel viewModel = new();

    public ActivityChartsSubPage()
    {
        InitializeComponent();

        Title = Lang.CoursesSubPage_ActivityChart;
        ShowToolbarBackButton = true;

        BindingContext = viewModel;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        viewModel.Initialize();
    }

    public override void OnDisappearing()
    {
        base.OnDisappearing();
        viewModel.SaveDay();
    }

    void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ActivityChartsCollectionViewModel.ElementToScrollTo)) return;

        var row = ActivitiesLayout.Children.OfType<Element>()
            .FirstOrDefault(child => child.BindingContext == viewModel.ElementToScrollTo);
        if (row != null)
        {
            _ = ActivitiesScrollView.ScrollToAsync(row, ScrollToPosition.Start, false);
        }
    }

    void PreviousDayButton_Clicked(object? sender, EventArgs e)
    {
        ExecuteIfEnabled(viewModel.PreviousDayCommand);
    }

    void NextDayButton_Clicked(object? sender, EventArgs e)
    {
        ExecuteIfEnabled(viewModel.NextDayCommand);
    }

    /// <summary>
    /// The view model's commands raise no CanExecuteChanged, so they are asked on each click.
    /// </summary>
    static void ExecuteIfEnabled(ICommand command)
    {
        if (command.CanExecute(null))
        {
            command.Execute(null);
        }
    }
}

public class ActivityChartsSubPageIos : ActivityChartsSubPage
{
}

public class ActivityChartsSubPageAndroid : ActivityChartsSubPage
{
}
