/*
 * An Exception that carries only a message and adds no members.
 */
namespace Flow.Maui.Managers;

public class UserIsStimulatingException : Exception
{
    public UserIsStimulatingException(string message) : base(message) { }
}
