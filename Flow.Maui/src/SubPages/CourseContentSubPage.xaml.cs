using Acr.UserDialogs;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;
using Flow.Maui.Views.Cells.Courses;

namespace Flow.Maui.SubPages;

/// <summary>
/// One course: its description, its sessions, and a button that starts the next session in the
/// chat. The CourseContentViewModel arrives as BindingContext and is renewed from the program each
/// time the page appears.
/// </summary>
public partial class CourseContentSubPage : BaseSubPage
{
    public CourseContentSubPage()
    {
        InitializeComponent();

        ShowToolbarBackButton = true;
        BindableLayout.SetItemTemplateSelector(SessionsRoot, new CoursesTemplateSelector());
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is not CourseContentViewModel viewModel) return;

        Title = viewModel.CourseModel.Title;
        StartButton.IsVisible = viewModel.NextSession != null;
    }

    /// <summary>
    /// Shows the course as the program now stands, e.g. after one of its sessions was finished.
    /// </summary>
    public override async void OnAppeared()
    {
        base.OnAppeared();

        await App.AppManager.UserManager.BehaviouralTherapyProgramCacher.LoadResponse(ShowCourse, (program, isUpdated) =>
        {
            if (isUpdated != false) ShowCourse(program);
        });
    }

    void ShowCourse(BehaviouralTherapyProgramResponseModel? program)
    {
        if (BindingContext is not CourseContentViewModel viewModel) return;

        var course = program?.Courses?.FirstOrDefault(courseModel => courseModel.Title == viewModel.CourseModel.Title);
        if (course != null)
        {
            BindingContext = new CourseContentViewModel(course) { IsDisabled = program!.HomeHasMandatoryItem };
        }
    }

    async void StartButton_Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not CourseContentViewModel { NextSession: { } nextSession } viewModel || ParentContainer == null) return;

        if (viewModel.IsDisabled)
        {
            Alert.ShowSafe(Lang.CoursesSubPage_CantStartMandatorySession_Message,
                Lang.CoursesSubPage_CantStartMandatorySession_Title, Lang.Alert_ok);
            return;
        }

        using (UserDialogs.Instance.Loading(string.Empty, maskType: MaskType.None))
        {
            var chatSubPage = await ChatSubPage.InitStartedSessionChatSubPage(nextSession.Id);
            if (chatSubPage != null && ParentContainer != null)
            {
                await ParentContainer.PresentSubPage(chatSubPage, SubPageTransition.SlideHorizontal);
            }
        }
    }
}
