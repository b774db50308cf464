namespace Flow.Maui.Headset
{
    public class HeadsetSound
    {
        /// <summary>Tone frequency in Hz.</summary>
        public ushort Pitch { get; set; }

        /// <summary>Tone length in milliseconds.</summary>
        public ushort Duration { get; set; }
    }
}
