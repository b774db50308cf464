// Stand-in for the CommunityToolkit.Maui package (not served here): namespaces the app imports
// without using anything from them, each with one small type of the kind it holds.
using System.Collections.ObjectModel;

namespace CommunityToolkit.Maui.Core.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) => new(items);
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class ColorAnimationExtensions
    {
        /// <summary>Fades the background colour to <paramref name="color"/>; true when cancelled.</summary>
        public static Task<bool> BackgroundColorTo(this VisualElement element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
        {
            var from = element.BackgroundColor ?? Colors.Transparent;
            var done = new TaskCompletionSource<bool>();
            new Animation(t => element.BackgroundColor = new Color(
                    (float)(from.Red + (color.Red - from.Red) * t),
                    (float)(from.Green + (color.Green - from.Green) * t),
                    (float)(from.Blue + (color.Blue - from.Blue) * t),
                    (float)(from.Alpha + (color.Alpha - from.Alpha) * t)))
                .Commit(element, nameof(BackgroundColorTo), rate, length, easing, (_, cancelled) => done.SetResult(cancelled));
            return done.Task;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    /// <summary>Where a file was saved, or why it was not.</summary>
    public record FileSaverResult(string? FilePath, Exception? Exception);
}
