using CommunityToolkit.Maui.Views;

namespace Flow.Maui.Views;

/// <summary>
/// A MediaElement that lets go of its video when it is hidden, so a hidden player never goes on
/// playing out of sight. Whoever shows it again gives it its video again.
/// </summary>
public class SaferMediaElement : MediaElement
{
    protected override void OnPropertyChanged(string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(IsVisible) && !IsVisible)
        {
            Source = null;
        }
    }
}
