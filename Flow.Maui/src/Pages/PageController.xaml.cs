/*
 * Navigation host with a white bar. ShowPage pushes a page and then removes every other page so it
 * is the only one left, while ShowPageWithBackButton keeps the stack for back navigation.
 */
using System.Linq;

namespace Flow.Maui.Pages;

public class PageController : NavigationPage
{
    public PageController(Page page) : base(page)
    {
        BarBackgroundColor = Colors.White;
    }

    public async Task ShowPage(Page page)
    {
        await Navigation.PushAsync(page);
        ClearStack();
    }
    
    public async Task ShowPageWithBackButton(Page page)
    {
        await Navigation.PushAsync(page);
    }

    void ClearStack()
    {
        // Snapshot the stack before removing pages from it.
        var pages = Navigation.NavigationStack.ToList();
        foreach (var page in pages.Where(page => !page.Equals(CurrentPage)))
            Navigation.RemovePage(page);
    }
}
