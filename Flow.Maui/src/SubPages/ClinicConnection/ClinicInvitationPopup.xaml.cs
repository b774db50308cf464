/*
 * Popup for a clinic invitation that sends the patient's accept or decline answer through the API
 * and then swaps the invitation layout for the matching outcome layout. Its view model is built on
 * the first appearance from the connections cache. Close dismisses it and tells the PopupsManager
 * that the clinic invitation popup is no longer shown. The settings button closes the popup first
 * and then presents the clinic connections page.
 */
using Flow.Maui.Api;
using Flow.Maui.Managers;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.ClinicConnection;

/// <summary>
/// Asks the patient to accept or decline a clinic's invitation, then shows the outcome in place.
/// </summary>
public partial class ClinicInvitationPopup : BaseSubPage
{
    readonly ClinicViewModel clinic;
    /// <summary>
    /// Set before any dismissal, so a disappearance caused by Close or by OnDisappearing itself
    /// does not start a second Dismiss.
    /// </summary>
    bool isDisappearing;

    public ClinicInvitationPopup(ClinicViewModel clinic)
    {
        InitializeComponent();

        AllowNativeBackButton = false;
        DimBackground = true;
        // The toolbar stimulation button shows only if the headset is stimulating when the popup
        // is built.
        ShowToolbarStimulationButton = App.AppManager.Headset.IsStimulating;

        this.clinic = clinic;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();
        // Built only when no BindingContext exists yet, so later appearances keep the same view
        // model.
        BindingContext ??= new ClinicInvitationViewModel(App.AppManager.UserManager.PatientClinicConnectionsResponseCacher, ParentContainer!)
        {
            Clinic = clinic
        };
    }

    public override void OnDisappearing()
    {
        if (isDisappearing)
            return;
        isDisappearing = true;
        base.OnDisappearing();
        Dismiss(SubPageTransition.SlideVertical);
    }

    async void AcceptButton_Clicked(object? sender, EventArgs e)
    {
        await Answer(true, AcceptButton, AcceptedLayout);
    }

    async void DenyButton_Clicked(object? sender, EventArgs e)
    {
        await Answer(false, DenyButton, DeniedLayout);
    }

    /// <summary>
    /// On success the spinner stays on because the invitation layout holding the button is hidden;
    /// on an API failure the spinner stops, an alert shows, and the popup closes without an
    /// outcome.
    /// </summary>
    async Task Answer(bool accept, LargeButton button, View outcomeLayout)
    {
        try
        {
            button.IsActivityIndicatorVisible = true;
            await App.AppManager.MainApiClient.SetClinicConnection(clinic.ClinicConnection.Clinic.Id, accept);
            App.AppManager.TrackingManager.TrackClinicInvitationResponse(clinic.ClinicName, accept);
            InvitationLayout.IsVisible = false;
            outcomeLayout.IsVisible = true;
        }
        catch (ApiClientException ex)
        {
            button.IsActivityIndicatorVisible = false;
            await Alert.ShowFromException(ex);
            await Close();
        }
    }

    async void CloseButton_Clicked(object? sender, EventArgs e)
    {
        await Close();
    }

    async void GoToSettingsButton_Clicked(object? sender, EventArgs e)
    {
        // Read before Close, because after dismissal the popup may no longer have a container to
        // present from.
        var parentContainer = ParentContainer;
        await Close();
        if (parentContainer != null)
        {
            await parentContainer.PresentSubPage(new ClinicConnectionsSubPage(), SubPageTransition.SlideHorizontal);
        }
    }

    async Task Close()
    {
        isDisappearing = true;
        await Dismiss(SubPageTransition.SlideVertical);
        // Runs after the dismissal has finished.
        App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.ClinicInvitation);
    }
}
