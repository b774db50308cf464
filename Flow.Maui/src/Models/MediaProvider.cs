/*
 * Media source names: YouTube, a plain link, or the image store.
 */
namespace Flow.Maui.Models;

public static class MediaProvider
{
    public const string YOUTUBE = "youtube";
    public const string LINK = "link";
    public const string IMAGE_STORE = "image-store";
}
