namespace Flow.Maui.SubPages.Support;

/// <summary>Actions a page runs through its WithBusy; a device serial number they hold stays locked.</summary>
public class BusyActions(Func<Func<Task>, Task> withBusy)
{
    public string? LockedSerialNumber { get; private set; }

    public bool IsSerialLocked => LockedSerialNumber != null;
}
