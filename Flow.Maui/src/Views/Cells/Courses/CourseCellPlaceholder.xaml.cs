/*
 * A XAML-defined content view whose code-behind only loads its compiled markup when constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Flow.Maui.Views.Cells.Courses;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CourseCellPlaceholder : ContentView
{
    public CourseCellPlaceholder()
    {
        // Builds the child elements declared in the XAML; without it the view renders empty.
        InitializeComponent();
    }
}
