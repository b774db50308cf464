using Flow.Maui.Localization;

namespace Flow.Maui;

public static class ExitWarning
{
    /// <summary>
    /// Runs an action that leaves the app (a web page, the share sheet), after asking the user
    /// whether to leave when showWarning is set; staying in the app skips the action.
    /// showExitingCard and generateSsoToken are accepted for the callers but have no effect: the
    /// app has no exiting card and its API offers no single sign-on token.
    /// </summary>
    public static async Task ExecuteWithExitWarning(Func<Task> action, bool showWarning = true, bool showExitingCard = true, bool generateSsoToken = false)
    {
        if (showWarning && !await Confirm.ShowAsyncSafe(Lang.AskUserIfStaysInTheApp_Message, null, Lang.AskUserIfStaysInTheApp_Leave_the_app, Lang.AskUserIfStaysInTheApp_Stay_in_app))
            return;

        await action();
    }
}
