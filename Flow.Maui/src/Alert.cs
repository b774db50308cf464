using Flow.Maui.Api;
using Flow.Maui.Localization;

namespace Flow.Maui;

/// <summary>
/// The app's alerts. Show needs the page to show on; the other methods use the page the user sees
/// (the top modal page of the app's page controller, else its current page). All of them run on the
/// page's dispatcher, so they can be called from any thread. The Safe methods log and swallow any
/// failure to show, and do nothing while there is no page.
/// </summary>
public static class Alert
{
    internal static Page? VisiblePage => App.PageController?.Navigation.ModalStack.LastOrDefault() ?? App.PageController?.CurrentPage;

    /// <summary>Returns true when the accept button is chosen (always, when there is no cancel button).</summary>
    public static Task<bool> Show(Page page, string title, string message, string accept, string? cancel = null)
    {
        return page.Dispatcher.DispatchAsync(async () =>
        {
            if (cancel == null)
            {
                await page.DisplayAlertAsync(title, message, accept);
                return true;
            }
            return await page.DisplayAlertAsync(title, message, accept, cancel);
        });
    }

    public static async Task ShowAsyncSafe(string message, string title, string button)
    {
        try
        {
            Page? page = VisiblePage;
            if (page != null)
                await Show(page, title, message, button);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    public static void ShowSafe(string message, string title, string? button)
    {
        _ = ShowAsyncSafe(message, title, button ?? Lang.Alert_ok);
    }

    public static Task ShowFromException(Exception ex)
    {
        return ex switch
        {
            NetworkException => NetworkError(),
            MaintenanceModeException => MaintenanceModeError(),
            TooManyRequestsException => TooManyRequestsError(),
            _ => UnexpectedError(),
        };
    }

    public static Task NetworkError() => ShowAsyncSafe(Lang.NetworkErrorAlert_text, Lang.NetworkErrorAlert_title, Lang.Alert_ok);

    public static Task MaintenanceModeError() => ShowAsyncSafe(Lang.MaintenanceModeAlert_text, Lang.MaintenanceModeAlert_title, Lang.Alert_ok);

    public static Task TooManyRequestsError() => ShowAsyncSafe(Lang.TooManyRequestsAlert_text, Lang.TooManyRequestsAlert_title, Lang.Alert_ok);

    public static Task UnexpectedError() => ShowAsyncSafe(Lang.UnexpectedErrorAlert_text, Lang.UnexpectedErrorAlert_title, Lang.Alert_ok);
}
