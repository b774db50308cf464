namespace Flow.Maui;

public static class Constants
{
    public static class Pages
    {
        /// <summary>The tallest the headset account's member list grows.</summary>
        public const int HeadsetListViewHeightMaxPx = 400;
    }
}
