using Flow.Maui.Localization;
using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

/// <summary>
/// One course opened from the course list: its sessions as cards and the session the start button
/// opens. CompletedIndex is the index of the last completed session (-1 before the first), so the
/// next session follows it; a finished course has none. IsDisabled marks a course that a mandatory
/// item blocks.
/// </summary>
public class CourseContentViewModel
{
    public CourseModel CourseModel { get; }

    public bool IsDisabled { get; set; }

    public IList<ItemViewModel> Sessions { get; }

    public ItemModel? NextSession =>
        CourseModel.CompletedIndex + 1 < Sessions.Count ? Sessions[CourseModel.CompletedIndex + 1].ItemModel : null;

    public string StartButtonText =>
        CourseModel.CompletedIndex < 0 ? Lang.CourseContentSubPage_StartButton : Lang.CourseContentSubPage_ContinueButton;

    public CourseContentViewModel(CourseModel courseModel)
    {
        CourseModel = courseModel;
        Sessions = (courseModel.Sessions ?? []).Select(session => new ItemViewModel(session)).ToList();
    }
}
