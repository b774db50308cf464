/*
 * Adapts a CourseModel to the shared card properties, which CoursesTemplateSelector shows with
 * CourseCell.
 */
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

/// <summary>
/// A course card: the course's title, summary, card image and colour.
/// </summary>
public class CourseViewModel : BaseItemViewModel
{
    public CourseModel CourseModel { get; }

    public override string? Title => CourseModel.Title;
    public override string? Description => CourseModel.Summary;
    /// <summary>
    /// The card image URL is converted implicitly to an ImageSource.
    /// </summary>
    public override ImageSource? Image => CourseModel.CardImageUrl;
    public override string? BackgroundColor => CourseModel.Color;
    public override bool IsCompleted => CourseModel.IsCompleted;
    public override bool IsLocked => CourseModel.IsLocked;

    /// <summary>
    /// The card has no ItemModel; its values come from CourseModel instead.
    /// </summary>
    public CourseViewModel(CourseModel courseModel) : base(null)
    {
        CourseModel = courseModel;
    }
}
