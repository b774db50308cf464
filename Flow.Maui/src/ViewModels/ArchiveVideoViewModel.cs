/*
 * Adapts a media message's video for an archive list: its thumbnail, its provider id as the video
 * link, and a title defaulting to empty, with no item model.
 */
using Flow.Maui.Models;
using Microsoft.Maui.Graphics;

namespace Flow.Maui.ViewModels
{
    public class ArchiveVideoViewModel : BaseItemViewModel
    {
        public ImageSource ImageSourceUrl { get; }
        public string VideoUrl { get; }
        public override string Title { get; }

        public ArchiveVideoViewModel(MessageMediaContent video) : base(null)
        {
            ImageSourceUrl = video.ThumbnailUrl;
            VideoUrl = video.ProviderId;
            Title = video.Title ?? "";
        }
    }
}
