namespace Flow.Maui.Utils;

public static class ViewUtils
{
    /// <summary>
    /// Once an element of the scroll view has expanded to targetHeight (after animationTime ms),
    /// scrolls just far enough to show its bottom, keeping its top in view.
    /// </summary>
    public static async void MakeExpandableElementVisible(ScrollView scrollView, Element element, double targetHeight, uint animationTime)
    {
        await Task.Delay((int)animationTime);

        double top = 0;
        for (Element? e = element; e != null && e != scrollView.Content; e = e.Parent)
        {
            if (e is VisualElement visualElement)
                top += visualElement.Y;
        }

        double scrollY = Math.Min(top, top + targetHeight - scrollView.Height);
        if (scrollY > scrollView.ScrollY)
            await scrollView.ScrollToAsync(scrollView.ScrollX, scrollY, true);
    }
}
