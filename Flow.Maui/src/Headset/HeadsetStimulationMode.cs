/*
 * Stimulation mode names exist both as strings and as an enum. Only the strings include none, and
 * the enum places Sham before Zero.
 */
namespace Flow.Maui.Headset;

public static class HeadsetStimulationModeStrings
{
    public const string ACTIVE = "active";
    public const string LOW_ACTIVE = "low-active";
    public const string ZERO = "zero";
    public const string SHAM = "sham";
    public const string NONE = "none";
}

public enum HeadsetStimulationModes : int
{
    Active,
    LowActive,
    Sham,
    Zero,
}
