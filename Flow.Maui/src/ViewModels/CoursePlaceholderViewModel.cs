/*
 * Model-less item the courses list draws as a course skeleton.
 */
namespace Flow.Maui.ViewModels;

public class CoursePlaceholderViewModel : BaseItemViewModel
{
    public CoursePlaceholderViewModel() : base(null)
    {
    }
}
