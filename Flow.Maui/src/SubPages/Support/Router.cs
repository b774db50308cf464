using Flow.Maui.Pages;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages.Support;

public interface IRouter
{
    Task GoTo(string route);
    Task RunPath(string path);
}

public static class NavigationLocator
{
    /// <summary>The route that presents the named sub page on top of the current one.</summary>
    public static string Queue(string subPageName) => subPageName;
}

/// <summary>Presents a sub page, named by its type, on the main page's sub page container.</summary>
public class Router : IRouter
{
    public Task GoTo(string route) => RunPath(route);

    public Task RunPath(string path)
    {
        var type = typeof(Router).Assembly.GetTypes().Single(t => t.Name == path && t.IsSubclassOf(typeof(BaseSubPage)));
        var container = MainPage.Instance.FindByName<SubPageContainer>("SubPageContainer");
        return container.PresentSubPage((BaseSubPage)Activator.CreateInstance(type)!, SubPageTransition.SlideHorizontal);
    }
}
