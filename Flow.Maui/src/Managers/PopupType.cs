/*
 * Popup kinds, ranging from a stimulation reset to invitations and what's-new.
 */
namespace Flow.Maui.Managers;

public enum PopupType
{
    StimulationResetAvailable,
    HeadsetAccountInvitation,
    ClinicInvitation,
    WhatsNew
}
