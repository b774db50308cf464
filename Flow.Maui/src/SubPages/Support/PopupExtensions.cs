namespace Flow.Maui.SubPages.Support;

/// <summary>The button a popup closes with; closing it without a choice gives none (null).</summary>
public enum ActionSheetButtonLayout
{
}

public static class PopupExtensions
{
    /// <summary>Shows the view on a modal page until that page is closed; the result is the button chosen.</summary>
    public static async Task<object?> ShowPopupAsync(this INavigation navigation, View view)
    {
        var closed = new TaskCompletionSource<object?>();
        var page = new ContentPage { Content = view };
        page.Disappearing += (_, _) => closed.TrySetResult(null);
        await navigation.PushModalAsync(page);
        return await closed.Task;
    }
}
