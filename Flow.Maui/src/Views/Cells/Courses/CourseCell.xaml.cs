/*
 * Course card view; CoursesTemplateSelector uses it for each CourseViewModel.
 */
namespace Flow.Maui.Views.Cells.Courses;

public partial class CourseCell : ContentView
{
    public CourseCell()
    {
        InitializeComponent();
    }
}
