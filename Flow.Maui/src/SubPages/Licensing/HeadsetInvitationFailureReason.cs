/*
 * Reasons an invitation fails: the user is already a member or already the owner.
 */
namespace Flow.Maui.SubPages.Licensing;

public enum HeadsetInvitationFailureReason
{
    UserAlreayMember,
    UserAlreayOwner
}
