using Flow.Maui.ViewModels;
using Flow.Maui.Views.Cells.Home;

namespace Flow.Maui.Views.Cells.Courses;

/// <summary>
/// Picks the cell on the courses page: skeletons while loading, a course card per course, and the
/// small session card for the recommended sessions.
/// </summary>
public class CoursesTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate itemPlaceholderTemplate = new(typeof(SmallItemCellPlaceholder));
    private readonly DataTemplate coursePlaceholderTemplate = new(typeof(CourseCellPlaceholder));
    private readonly DataTemplate courseTemplate = new(typeof(CourseCell));
    private readonly DataTemplate sessionTemplate = new(typeof(SmallItemCell));

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
    {
        ItemPlaceholderViewModel => itemPlaceholderTemplate,
        CoursePlaceholderViewModel => coursePlaceholderTemplate,
        CourseViewModel => courseTemplate,
        _ => sessionTemplate
    };
}
