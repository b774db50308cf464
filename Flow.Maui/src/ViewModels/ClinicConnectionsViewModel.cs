/*
 * Keeps a bindable list of the patient's connected clinics. It fills the list first from the
 * cached response and then through the same ResponseCacher's LoadResponse. It also offers a share
 * command. Both loads go through OnClinicsLoaded, which rebuilds the list and raises change
 * notifications for the list and both visibility flags.
 */
namespace Flow.Maui.ViewModels;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;
using Flow.Maui.Views;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;

public class ClinicConnectionsViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private ResponseCacher<PatientClinicConnectionsResponseModel> clinicConnectionsCacher;
    private SubPageContainer subPageContainer;

    public ObservableCollection<ClinicViewModel> Clinics { get; set; } =
        new ObservableCollection<ClinicViewModel>();

    /// <summary>
    /// The two flags are exact opposites. With zero clinics, ShowConnectedClinics is false and
    /// ShowSharingInformation is true.
    /// </summary>
    public bool ShowConnectedClinics => Clinics.Count > 0;
    public bool ShowSharingInformation => Clinics.Count <= 0;
    public ICommand ShareCommand { get; set; }

    public ClinicConnectionsViewModel(
        ResponseCacher<PatientClinicConnectionsResponseModel> responseCacher,
        SubPageContainer subPageContainer
    )
    {
        clinicConnectionsCacher = responseCacher;
        this.subPageContainer = subPageContainer;
        // The share sheet runs inside ExitWarning.ExecuteWithExitWarning. The click is tracked
        // only after that awaited call returns.
        ShareCommand = new Command(async () =>
        {
            await ExitWarning.ExecuteWithExitWarning(() =>
                {
                    return Share.RequestAsync(
                        new ShareTextRequest
                        {
                            Text = Localization.Lang.ClinicPage_ShareMessage,
                            Uri = Localization.Lang.WebsitePartnershipUrl,
                        }
                    );
                }, false, true);
            App.AppManager.TrackingManager.TrackShareClinicClicked();
        });
    }

    public async Task Init()
    {
        // The steps run one after the other so the cached list shows first. The later load then
        // replaces it instead of racing it.
        await LoadFromCache();
        await LoadFromServer();
    }

    private async Task LoadFromCache()
    {
        PatientClinicConnectionsResponseModel? cachedClinics = await clinicConnectionsCacher.LoadCachedResponse();
        if (cachedClinics == null)
        {
            return;
        }

        // Cached data is passed with isUpdated true, so it always rebuilds the list.
        OnClinicsLoaded(cachedClinics, true);
    }

    private async Task LoadFromServer()
    {
        await clinicConnectionsCacher.LoadResponse(
            (loadedClinics, isUpdated) => OnClinicsLoaded(loadedClinics, isUpdated)
        );
    }

    private void OnClinicsLoaded(PatientClinicConnectionsResponseModel responseModel, bool? isUpdated)
    {
        // Only an explicit false skips the rebuild. A null isUpdated is handled like true and
        // rebuilds the list.
        if (isUpdated == false)
        {
            return;
        }

        // Clearing first makes a second load replace the cached entries rather than append to
        // them. A null response or null ClinicConnections leaves the list empty.
        Clinics.Clear();
        if (responseModel != null && responseModel.ClinicConnections != null)
        {
            foreach (ClinicConnectionModel clinic in responseModel.ClinicConnections)
            {
                Clinics.Add(new ClinicViewModel(clinic, subPageContainer));
            }
        }

        // The flags are computed from Clinics.Count and raise no notification of their own, so the
        // view is told here to re-read them after the rebuild.
        OnPropertyChanged(nameof(Clinics));
        OnPropertyChanged(nameof(ShowConnectedClinics));
        OnPropertyChanged(nameof(ShowSharingInformation));
    }

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
