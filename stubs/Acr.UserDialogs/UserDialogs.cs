// Stand-in for the Acr.UserDialogs package (not served here): only the loading indicator the app
// shows while it waits. Showing and hiding it is printed, as a phone would show and hide its spinner.
namespace Acr.UserDialogs;

public enum MaskType
{
    None
}

public interface IUserDialogs
{
    IDisposable Loading(string? title = null, MaskType? maskType = null);
}

public static class UserDialogs
{
    public static IUserDialogs Instance { get; } = new Dialogs();

    sealed class Dialogs : IUserDialogs
    {
        public IDisposable Loading(string? title = null, MaskType? maskType = null) => new LoadingIndicator(title);
    }

    /// <summary>The indicator is shown while this lives; disposing it hides it (once).</summary>
    sealed class LoadingIndicator : IDisposable
    {
        bool shown = true;

        public LoadingIndicator(string? title) => Console.WriteLine($"[loading] shown {title}".TrimEnd());

        public void Dispose()
        {
            if (!shown)
                return;
            shown = false;
            Console.WriteLine("[loading] hidden");
        }
    }
}
