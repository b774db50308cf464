/*
 * Holds one clinic for the invitation view and builds localized text from its name and sender. The
 * Clinic setter raises no change notification, so the two strings reflect whatever Clinic holds
 * when they are read.
 */
namespace Flow.Maui.ViewModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Views;

public class ClinicInvitationViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private ResponseCacher<PatientClinicConnectionsResponseModel> clinicConnectionCacher;
    private SubPageContainer subPageContainer;
    public ClinicViewModel Clinic { get; set; }

    /// <summary>
    /// With a null Clinic, a null argument goes to string.Format, which inserts it as empty text.
    /// </summary>
    public string ClinicInvitation_ClinicName =>
        string.Format(Localization.Lang.ClinicInvitation_ClinicName, Clinic?.ClinicName);

    public string ClinicInvitation_InvitedBy =>
        string.Format(Localization.Lang.ClinicInvitation_InvitedBy, Clinic?.InvitedBy);

    public ClinicInvitationViewModel(
        ResponseCacher<PatientClinicConnectionsResponseModel> responseCacher,
        SubPageContainer subPageContainer
    )
    {
        clinicConnectionCacher = responseCacher;
        this.subPageContainer = subPageContainer;
    }

    /// <summary>
    /// CallerMemberName fills in the calling member's name when no name is passed.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
