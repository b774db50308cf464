namespace Flow.Maui.SessionControllers;

public enum ChatSessionControllerState
{
    Started,
    Stopped,
    Finished,
    CompletedSessionLoaded,
    Undefined
}
