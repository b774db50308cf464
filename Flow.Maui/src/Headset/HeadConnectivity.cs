/*
 * Connectivity grades whose underlying values rise from None (0) to Good (3).
 */
namespace Flow.Maui.Headset;

public enum HeadConnectivity
{
    None,
    Bad,
    Fair,
    Good
}
