/*
 * Shows the patient's clinic connections through a ClinicConnectionsViewModel, which loads from
 * the user's connections cache and gets the page container, and hands the share and
 * clinician-directory buttons to it or to the browser.
 */
using Flow.Maui.Localization;
using Flow.Maui.Utils;
using Flow.Maui.ViewModels;

namespace Flow.Maui.SubPages.ClinicConnection;

/// <summary>
/// The clinics the patient is connected to, or, with none, how to share the app with a clinic.
/// </summary>
public partial class ClinicConnectionsSubPage : BaseSubPage
{
    public ClinicConnectionsSubPage()
    {
        InitializeComponent();

        Title = Lang.ClinicPage_Title;
        ShowToolbarBackButton = true;
    }

    public override async void OnAppearing()
    {
        base.OnAppearing();
        // The view model is built and loaded once, on the first appearance that has a container;
        // later appearances keep it.
        if (BindingContext != null || ParentContainer == null) return;

        var viewModel = new ClinicConnectionsViewModel(App.AppManager.UserManager.PatientClinicConnectionsResponseCacher, ParentContainer);
        BindingContext = viewModel;
        await viewModel.Init();
    }

    void ShareButton_Clicked(object? sender, EventArgs e)
    {
        (BindingContext as ClinicConnectionsViewModel)?.ShareCommand.Execute(null);
    }

    async void FindAClinicianButton_Clicked(object? sender, EventArgs e)
    {
        // Opening the clinician directory site goes through the exit warning first.
        await ExitWarning.ExecuteWithExitWarning(() => BrowserUtils.OpenAsync(Lang.WebsiteClinicianDirectory));
    }
}
