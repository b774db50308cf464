/*
 * An Exception kind with no members of its own, only its type.
 */
namespace Flow.Maui.Managers;

public class UserNotLoggedInException : Exception
{
}
