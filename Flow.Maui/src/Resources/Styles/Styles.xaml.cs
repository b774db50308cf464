/*
 * Loads the styles defined in the matching XAML into this resource dictionary.
 */
namespace Flow.Maui.Resources.Styles;

public partial class Styles : ResourceDictionary
{
    public Styles()
    {
        InitializeComponent();
    }
}
