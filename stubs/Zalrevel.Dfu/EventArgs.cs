// Stand-in for the Zalrevel.Dfu package (not served here): the arguments of its events.
using Zalrevel.Dfu.Enums;

namespace Zalrevel.Dfu.EventArgs;

public class DfuProgressChangedEventArgs : System.EventArgs
{
    /// <summary>Percent done, 0 to 100.</summary>
    public int Progress { get; set; }
}

public class DfuErrorReceivedEventArgs : System.EventArgs
{
    public DfuError Error { get; set; }
    public string Message { get; set; } = "";
}

public class DfuStateChangedEventArgs : System.EventArgs
{
    public DfuState NewState { get; set; }
}
