using Flow.Maui.Localization;

namespace Flow.Maui.SubPages;

/// <summary>
/// The clinic tab of an active clinician, who starts in-clinic stimulations from here.
/// </summary>
public partial class ClinicianSubPage : BaseSubPage
{
    public ClinicianSubPage()
    {
        InitializeComponent();

        Title = Lang.BottomNavigationBar_Clinic;
        ShowBottomNavigationBar = true;
    }

    void StartStimulationButton_Clicked(object? sender, EventArgs e)
    {
        App.AppManager.NotifyInClinicStimulationButtonClicked();
    }
}
