using Flow.Maui.Views;

namespace Flow.Maui.SubPages.ChatActivitySubPages;

/// <summary>
/// A sub page that a chat message opens. Its result goes back to the chat through RespondCallback,
/// which is handed on to the next page when a wizard presents one.
/// </summary>
public abstract class BaseChatActivitySubPage : BaseSubPage
{
    public Action<object?>? RespondCallback { get; set; }

    protected void Respond(object? value)
    {
        RespondCallback?.Invoke(value);
    }

    protected async Task PresentActivitySubPage(BaseChatActivitySubPage page)
    {
        if (ParentContainer == null) return;

        page.RespondCallback = RespondCallback;
        await ParentContainer.PresentSubPage(page, SubPageTransition.SlideHorizontal);
    }
}
