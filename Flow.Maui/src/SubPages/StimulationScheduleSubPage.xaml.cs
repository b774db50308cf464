/*
 * Shows the user's stimulation schedule as a scrolling list of period headers and weeks, next to a
 * guide tab with FAQ items. On appearing, a spinner is shown, any cached schedule is drawn, and
 * then the server is asked; the list is rebuilt only when the server reports a change. A headset
 * stimulation-stopped event and a confirmed reset run the same server load. InitSchedule flattens
 * the model into view models, replaces the whole collection, fills the guide, scrolls to the
 * current week and fades the spinner out.
 */
using Flow.Maui.ViewModels;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Headset;
using Flow.Maui.Models;
using Flow.Maui.Utils;
using Flow.Maui.Localization;
using Flow.Maui.Views;

namespace Flow.Maui.SubPages;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StimulationScheduleSubPage : BaseSubPage
{
    /// <summary>
    /// Replaced by a fresh collection on every InitSchedule rather than edited in place;
    /// ScrollToToday searches whatever collection is current.
    /// </summary>
    private FasterObservableCollection<BaseStimulationScheduleViewModel> scheduleViewModels = new();

    public StimulationScheduleSubPage()
    {
        InitializeComponent();

        Title = Lang.StimulationSchedule_PageTitle;
        ShowBottomNavigationBar = true;

        ScheduleCollectionView.ItemTemplate = new StimulationScheduleTemplateSelector();

        // Detached in OnRemoved; without that, the handler would keep reloading for a page that is
        // gone.
        App.AppManager.Headset.StimulationStopped += Headset_OnStimulationStopped;

        if (!Config.ShowStimulationGuide)
        {
            GuideTabLabel.IsVisible = false;
        }
    }

    public override async void OnAppearing()
    {
        ShowSpinner();

        // The cache goes first so something shows quickly; the server load that follows may redraw
        // the list.
        await LoadCachedSchedule();
        await LoadScheduleFromServer();

        // The last visible FAQ item depends on whether item 10 is shown; expanding it scrolls the
        // guide so its content comes into view.
        var lastCollapsibleItem = Config.ShowResetStimulationScheduleUi ? FaqItem_10 : FaqItem_09;
        lastCollapsibleItem.Expanded += LastCollapsibleItem_Expanded;

        StimulationGuide_ResetSchedule.IsVisible = Config.ShowResetStimulationScheduleUi;
        FaqItem_10.IsVisible = Config.ShowResetStimulationScheduleUi;
    }

    private async Task LoadCachedSchedule()
    {
        var cachedSchedule = await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadCachedResponse();
        if (cachedSchedule is null) return;

        // Yields once before waiting for the page transition, so a cache hit is never drawn
        // synchronously inside OnAppearing.
        await Task.Delay(1);
        
        await WaitForTransitionIn();

        await InitSchedule(cachedSchedule);
    }

    private async Task LoadScheduleFromServer()
    {
        // The callback receives the loaded schedule and whether it differs from what was cached;
        // an unchanged response leaves the list as it is.
        await App.AppManager.UserManager.StimulationScheduleResponseCacher.LoadResponse(async (loadedSchedule, isUpdated) =>
        {
            if (isUpdated == false) return;

            await WaitForTransitionIn();

            await InitSchedule(loadedSchedule);
        });
    }

    private async Task InitSchedule(StimulationScheduleResponseModel scheduleModel)
    {
        if (scheduleModel.Periods is null) return;

        var tempViewModels = new List<BaseStimulationScheduleViewModel>();

        // The first period gets no header row, and each later one gets a header before its weeks.
        // Periods of 2 and 3 weeks give W, W, P, W, W, W, which is six items.
        int periodIndex = 0;
        foreach (var period in scheduleModel.Periods)
        {
            if (periodIndex > 0)
            {
                var periodViewModel = new StimulationSchedulePeriodViewModel(period);
                tempViewModels.Add(periodViewModel);
            }

            foreach (var week in period.Weeks)
            {
                var weekViewModel = new StimulationScheduleWeekViewModel(week, IsCurrentWeek(week));
                tempViewModels.Add(weekViewModel);
            }

            periodIndex++;
        }

        ScheduleCollectionView.IsVisible = true;

        await Task.Delay(100);
        // The items are built in a temporary list and added in one AddRange to a new collection,
        // so the view is bound to a fully filled source.
        scheduleViewModels = new FasterObservableCollection<BaseStimulationScheduleViewModel>();
        scheduleViewModels.AddRange(tempViewModels);
        ScheduleCollectionView.ItemsSource = scheduleViewModels;

        InitGuide(scheduleModel);
        ScrollToToday();

        await HideSpinner();
    }

    private void InitGuide(StimulationScheduleResponseModel scheduleModel)
    {
        // Whether a reset is allowed comes straight from the server model.
        ResetScheduleButton.IsEnabled = scheduleModel.CanReset;

        // Custom periods (not 3/5/2) need special guide
        var latestPeriodModel = scheduleModel.Periods?.Last();
        if (latestPeriodModel is not null)
        {
            if (IsCustomSchedule(latestPeriodModel))
            {
                StimulationGuide_Information.IsVisible = false;
                StimulationGuide_Information_CustomSchedule.IsVisible = true;

                // Formats the first week's start as "MMM dd" in the UI culture with the first
                // letter upper-cased; this is null when the latest period has no weeks or no start
                // date.
                var startDateString = latestPeriodModel.Weeks?.FirstOrDefault()?.LocalWeekStartDate?.Date.ToString("MMM dd", LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
                StimulationGuide_CustomSchedule_StartDateLabel.Text = string.Format(Lang.StimulationSchedule_StartDateText, startDateString);
                StimulationGuide_CustomSchedule_ActivationLabel.Text = string.Format(Lang.StimulationSchedule_ActivationText, latestPeriodModel.MaxNumIntensivePerWeek, latestPeriodModel.NumIntensiveWeeks);
                StimulationGuide_CustomSchedule_StrengtheningLabel.Text = string.Format(Lang.StimulationSchedule_StrengtheningText, latestPeriodModel.MaxNumMaintenancePerWeek);
            
                // Disable strengthen mode faq item for custom schedules
                FaqItem_12.IsVisible = false;
            }
        }

        // A reset blocked for an "active-patient" reason swaps the reset guide text for the
        // custom-schedule wording.
        if (!scheduleModel.CanReset && scheduleModel.ResetBlockType == "active-patient")
        {
            StimulationGuide_ResetSchedule_Label_01.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_01;
            StimulationGuide_ResetSchedule_Label_02.Text = Lang.StimulationGuide_ResetCustomSchedule_Text_02;
        }
    }

    private bool IsCustomSchedule(StimulationSchedulePeriodModel periodModel)
    {
        // 3 intensive weeks, 5 intensive sessions per week and 2 maintenance sessions per week is
        // the standard plan; any difference, such as 4/5/2, counts as custom.
        return (
            periodModel.NumIntensiveWeeks != 3 ||
            periodModel.MaxNumIntensivePerWeek != 5 ||
            periodModel.MaxNumMaintenancePerWeek != 2
        );
    }

    private bool IsCurrentWeek(StimulationScheduleWeekModel week)
    {
        var startDateValid = week.LocalWeekStartDate is not null;
        var endDateValid = week.LocalWeekEndDate is not null;
        if (!startDateValid || !endDateValid)
        {
            return false;
        }

        // Only dates are compared, and both ends are inclusive, so a week ending on Sunday still
        // matches at 23:00 that Sunday.
        var now = DateTime.Now.Date;
        return
            now >= week.LocalWeekStartDate?.Date &&
            now <= week.LocalWeekEndDate?.Date;
    }

    private void ShowSpinner()
    {
        SpinnerPane.Opacity = 1;
        SpinnerPane.IsVisible = true;
    }

    private async Task HideSpinner()
    {
        // Holds the spinner for 400 ms, then fades it out over 500 ms, and only then hides it.
        await Task.Delay(400);
        await SpinnerPane.FadeTo(0, 500, Easing.Linear);
        SpinnerPane.IsVisible = false;
    }

    private void ScrollToToday()
    {
        var todaysWeek = scheduleViewModels.FirstOrDefault(baseViewModel =>
        {
            if (baseViewModel is not StimulationScheduleWeekViewModel viewModel) return false;
            return viewModel.IsCurrentWeek;
        }) as StimulationScheduleWeekViewModel;

        if (todaysWeek is not null)
        {
            // The list is ungrouped, so the group index is -1.
            ScheduleCollectionView.ScrollTo(todaysWeek, -1, position: ScrollToPosition.Center, animate: false);
        }
        else if (scheduleViewModels.Count > 0)
        {
            // If current date not found, set focus to end of the schedule
            ScheduleCollectionView.ScrollTo(Math.Max(0, scheduleViewModels.Count - 6), -1, position: ScrollToPosition.Center, animate: false);
        }
    }

    public override void OnRemoved()
    {
        base.OnRemoved();

        App.AppManager.Headset.StimulationStopped -= Headset_OnStimulationStopped;
    }

    /// <summary>
    /// Reloads from the server so that a finished stimulation shows in the schedule.
    /// </summary>
    private async void Headset_OnStimulationStopped()
    {
        await LoadScheduleFromServer();
    }

    private void ScheduleButton_Clicked(object sender, EventArgs e)
    {
        ScheduleRoot.IsVisible = true;
        GuideScrollView.IsVisible = false;

        // Tab state is shown only by swapping the two label styles from application resources.
        ScheduleTabLabel.Style = (Style)Application.Current.Resources["TabBarActiveText"];
        GuideTabLabel.Style = (Style)Application.Current.Resources["TabBarInactiveText"];
    }

    private void GuideButton_Clicked(object sender, EventArgs e)
    {
        ScheduleRoot.IsVisible = false;
        GuideScrollView.IsVisible = true;

        ScheduleTabLabel.Style = (Style)Application.Current.Resources["TabBarInactiveText"];
        GuideTabLabel.Style = (Style)Application.Current.Resources["TabBarActiveText"];
    }

    private void LastCollapsibleItem_Expanded(Element element)
    {
        // The scroll is started but not awaited.
        GuideScrollView.ScrollToAsync(element, ScrollToPosition.MakeVisible, true);
    }

    private async void ResetScheduleButton_Clicked(object sender, EventArgs e)
    {
        // The alert body joins the two texts with a blank line between them.
        bool yes = await Application.Current.MainPage.DisplayAlert(Lang.ResetStimulationScheduleAlert_Title, $"{Lang.ResetStimulationScheduleAlert_Text_01}{Environment.NewLine}{Environment.NewLine}{Lang.ResetStimulationScheduleAlert_Text_02}", Lang.ResetStimulationScheduleAlert_YesButton, Lang.ResetStimulationScheduleAlert_NoButton);

        if (yes)
        {
            try
            {
                // After the reset, the schedule and then the next-stimulation cache are reloaded.
                // Any exception in these steps goes to Alert.ShowFromException, and the success
                // alert is then skipped.
                await App.AppManager.MainApiClient.ResetStimulationSchedule();

                // Refresh data from server
                await LoadScheduleFromServer();
                await App.AppManager.UserManager.NextStimulationCacher.LoadResponse();

                await Application.Current.MainPage.DisplayAlert(Lang.ResetStimulationScheduleSuccess_Title, Lang.ResetStimulationScheduleSuccess_Text, Lang.Alert_close);
            }
            catch (Exception ex)
            {
                await Alert.ShowFromException(ex);
            }
        }
    }
}
