// Stand-in for the Zalrevel.Dfu package (not served here): update states and error codes.
namespace Zalrevel.Dfu.Enums;

public enum DfuState
{
    Starting,
    Uploading,
    Completed,
    Aborted,
    Error
}

public enum DfuError
{
    FileNotFound = 0x1001,
    FileInvalid = 0x1003
}
