// Stand-in for the Segment analytics package (not served here): the level of a log message.
namespace Segment.Logger;

public enum Level
{
    Debug,
    Info,
    Warning,
    Error
}
