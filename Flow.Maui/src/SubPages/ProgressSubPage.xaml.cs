/*
 * Shows treatment progress. Each time the page appears it requests the user profile with two
 * callbacks, one for a cached copy and one for the loaded result, and both lead to
 * ShowUserProfile, which binds one view model to the time selector and both graphs.
 */
using System.Threading.Tasks;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.ViewModels;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;
public partial class ProgressSubPage : BaseSubPage
{
    public ProgressSubPage()
    {
        InitializeComponent();
        Title = Lang.BottomNavigationBar_Progress;
        ShowBottomNavigationBar = true;
    }

    public override void OnAppearing()
    {
        base.OnAppearing();

        App.AppManager.UserManager.LoadUserProfile(CachedUserProfileLoaded, UserProfileLoaded);
    }

    void UserProfileLoaded(UserProfileResponseModel userProfile, bool? isUpdated)
    {
        // Only an explicit false skips the redraw, so both true and null still show the profile.
        if (isUpdated == false) return;
        ShowUserProfile(userProfile);
    }

    void CachedUserProfileLoaded(UserProfileResponseModel userProfile)
    {
        ShowUserProfile(userProfile);
    }

    async Task ShowUserProfile(UserProfileResponseModel userProfile)
    {
        // Binding waits until the page's entry transition has finished.
        await WaitForTransitionIn();

        // Without results, any earlier bindings stay as they are.
        if (userProfile.MadrsResults != null)
        {
            // The time selector and both graphs bind to this one shared instance.
            var viewModel = new TreatmentProgressViewModel(userProfile.MadrsResults, userProfile.StimulationWeeks, ParentContainer);

            TimeSelector.BindingContext = viewModel;
            MadrsGraphView.BindingContext = viewModel;
            StimulationGraphView.BindingContext = viewModel;
        }
    }
}
