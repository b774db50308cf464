/*
 * Notification permission state: authorized, denied, or not yet determined.
 */
namespace Flow.Maui.Utils;

public enum NotificationPermission
{
    Authorized,
    Denied,
    NotDetermined
}
