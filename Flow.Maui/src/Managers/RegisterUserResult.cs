/*
 * Registration outcomes, including duplicate accounts, blacklisting, and passwords that are too
 * short or too common.
 */
namespace Flow.Maui.Managers;

public enum RegisterUserResult
{
    Success,
    AlreadyRegistered,
    Failure,
    NetworkError,
    ServerFailure,
    Blacklisted,
    MaintenanceMode,
    TooManyRequestsError,
    TooShortPassword,
    TooCommonPassword,
}
