/*
 * Login outcomes that separate network, maintenance and rate-limit failures from general failure.
 */
namespace Flow.Maui.Managers;

public enum LoginUserResult
{
    Success,
    Failure,
    NetworkError,
    MaintenanceMode,
    TooManyRequestsError,
}
