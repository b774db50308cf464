/*
 * Code-behind that builds the archive video card from its XAML layout.
 */
using Flow.Maui.Views;
using Flow.Maui.ViewModels;

namespace Flow.Maui.Views.Cells.Archive;

public partial class ArchiveVideoItemView : ContentView
{
    public ArchiveVideoItemView()
    {
        InitializeComponent();
    }
}
