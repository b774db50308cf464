/*
 * One clinic connection as the invitation popup and the connections list show it: the clinic's
 * name and the clinician who sent the invitation.
 */
namespace Flow.Maui.ViewModels;
using Flow.Maui.Models;
using Flow.Maui.Views;

public class ClinicViewModel
{
    private SubPageContainer subPageContainer;

    public ClinicConnectionModel ClinicConnection { get; }

    public string ClinicName => ClinicConnection.Clinic?.Name ?? "";

    public string InvitedBy => ClinicConnection.Clinician == null ? "" :
        string.Join(" ", new[] { ClinicConnection.Clinician.Honorific, ClinicConnection.Clinician.FirstName, ClinicConnection.Clinician.LastName }
            .Where(part => !string.IsNullOrWhiteSpace(part)));

    public ClinicViewModel(ClinicConnectionModel clinicConnection, SubPageContainer subPageContainer)
    {
        ClinicConnection = clinicConnection;
        this.subPageContainer = subPageContainer;
    }
}
