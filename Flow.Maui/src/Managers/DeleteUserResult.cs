/*
 * Account deletion outcomes: success, a wrong password, four blocking reasons, and service or
 * network failures.
 */
namespace Flow.Maui.Managers;

public enum DeleteUserResult
{
    Success,
    PasswordMismatch,
    DeletionBlockedClinician,
    DeletionBlockedReturnRequest,
    DeletionBlockedSubscription,
    DeletionBlockedOrder,
    MaintenanceMode,
    TooManyRequestsError,
    NetworkError,
    Failure,
}
