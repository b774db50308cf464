namespace Flow.Maui;

/// <summary>
/// A two-button question on the page the user sees. Returns true for accept; false for cancel,
/// when there is no page, or when the question cannot be shown.
/// </summary>
public static class Confirm
{
    public static async Task<bool> ShowAsyncSafe(string message, string? title, string accept, string cancel)
    {
        try
        {
            Page? page = Alert.VisiblePage;
            return page != null && await Alert.Show(page, title, message, accept, cancel);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            return false;
        }
    }
}
