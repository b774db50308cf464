/*
 * Shows a tab bar of four fixed tabs plus a clinic tab that appears only when a cached clinician
 * response says the user is active, and splits the bar's width evenly among them. A tap marks one
 * tab active and asks the shared SubPageContainer to swap its current page for a new instance of
 * that tab's page type. The host must set SubPageContainer and BottomNavigationBarRow; until then
 * navigation and animations do nothing. UpdateCurrentSubPage then grows or collapses that grid row
 * depending on whether the shown page wants the bar.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Localization;
using Flow.Maui.SubPages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Flow.Maui.ViewModels;
using System.Collections.ObjectModel;

namespace Flow.Maui.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BottomNavigationBar : StackLayout
{
    private readonly ObservableCollection<BottomNavigationBarItemViewModel> items;
    private const double BASE_HEIGHT = 76.0;
    private const int NAVIGATION_BAR_ANIMATION_TIME = 150;
    private readonly BottomNavigationBarItemViewModel clinicItem;
    public SubPageContainer SubPageContainer { get; set; }

    public RowDefinition BottomNavigationBarRow { get; set; }
    /// <summary>
    /// Static and built from the static inset, so all instances share one height; an inset of 20
    /// gives 96.
    /// </summary>
    public static GridLength TotalHeight => BASE_HEIGHT + safeAreaBottomInset;

    static double safeAreaBottomInset;
    public double SafeAreaBottomInset
    {
        get => safeAreaBottomInset;
        set
        {
            // The assigned value is halved before storing, so setting 40 stores 20; the row is
            // only resized while visible so a hidden bar stays collapsed.
            safeAreaBottomInset = value * 0.5;

            if (BottomNavigationBarRow != null && IsVisible)
                BottomNavigationBarRow.Height = TotalHeight;
        }
    }

    public BottomNavigationBar()
    {
        // Kept outside the list so UpdateClinicItem can add and remove this one instance, and its
        // Tapped handler is attached only once.
        clinicItem = new BottomNavigationBarItemViewModel
        {
            Title = Lang.BottomNavigationBar_Clinic,
            ActiveImage = "navigation_bar_clinic_active.png",
            InactiveImage = "navigation_bar_clinic_inactive.png",
            SubPageType = typeof(ClinicianSubPage),
            IsActive = false
        };
        // Must run before SetItemsSource below, since it creates ItemsStackLayout.
        InitializeComponent();
        items = new ObservableCollection<BottomNavigationBarItemViewModel>()
        {
            new BottomNavigationBarItemViewModel
            {
                Title = Lang.BottomNavigationBar_Home,
                ActiveImage = "navigation_bar_home_active.png",
                InactiveImage = "navigation_bar_home_inactive.png",
                SubPageType = typeof(HomeSubPage),
                IsActive = true,
            },
            new BottomNavigationBarItemViewModel
            {
                Title = Lang.BottomNavigationBar_Stimulation,
                ActiveImage = "navigation_bar_stimulation_active.png",
                InactiveImage = "navigation_bar_stimulation_inactive.png",
                SubPageType = typeof(StimulationScheduleSubPage),
                IsActive = false
            },
            new BottomNavigationBarItemViewModel
            {
                Title = Lang.BottomNavigationBar_Courses,
                ActiveImage = "navigation_bar_courses_active.png",
                InactiveImage = "navigation_bar_courses_inactive.png",
                SubPageType = typeof(CoursesSubPage),
                IsActive = false
            },
            new BottomNavigationBarItemViewModel
            {
                Title = Lang.BottomNavigationBar_Progress,
                ActiveImage = "navigation_bar_progress_active.png",
                InactiveImage = "navigation_bar_progress_inactive.png",
                SubPageType = typeof(ProgressSubPage),
                IsActive = false
            }
        };

        foreach (var item in items)
        {
            item.Tapped += Item_Tapped;
        }

        clinicItem.Tapped += Item_Tapped;

        UpdateClinicItem();

        // Adding or removing the clinic tab recalculates every tab's width; OnSizeAllocated covers
        // the first layout.
        items.CollectionChanged += (sender, args) => UpdateItemWidths();

        BindableLayout.SetItemsSource(ItemsStackLayout, items);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        UpdateItemWidths();
    }

    private void UpdateItemWidths()
    {
        // Width is not positive before the first layout, so dividing it would give useless widths;
        // at 375 with five tabs each gets 75.
        if (Width <= 0)
            return;
        foreach (var item in items)
        {
            item.ItemWidth = Width / items.Count;
        }
    }
    public void UpdateCurrentSubPage(BaseSubPage subPage)
    {
        if (subPage.ShowBottomNavigationBar)
        {
            AnimateIn();
        }
        else
        {
            AnimateOut();
        }
    }

    private void AnimateIn()
    {
        if (SubPageContainer == null || BottomNavigationBarRow == null)
            return;
        // Skips restarting when the row is already at full height.
        if (BottomNavigationBarRow.Height.Value >= TotalHeight.Value)
            return;
        // The bar must be visible before its row starts growing from 0.
        this.IsVisible = true;
        var animation = new Microsoft.Maui.Controls.Animation(v => BottomNavigationBarRow.Height = v, 0, TotalHeight.Value);
        animation.Commit((IAnimatable)this, "NavigationBarAppearing", 16, (uint)NAVIGATION_BAR_ANIMATION_TIME, Easing.CubicInOut, (v, c) =>
        {
            // Snaps to the exact height and shrinks the container back to one row once the bar has
            // fully reappeared.
            BottomNavigationBarRow.Height = TotalHeight;
            Grid.SetRowSpan(SubPageContainer, 1);
        });
    }

    private void AnimateOut()
    {
        if (SubPageContainer == null || BottomNavigationBarRow == null)
            return;
        if (BottomNavigationBarRow.Height.Value <= 0)
            return;
        // The container spans both rows before the bar shrinks, so it fills the space as the row
        // collapses.
        Grid.SetRowSpan(SubPageContainer, 2);
        SubPageContainer.RaiseChild(this);
        var animation = new Microsoft.Maui.Controls.Animation(v => BottomNavigationBarRow.Height = v, TotalHeight.Value, 0);
        animation.Commit((IAnimatable)this, "NavigationBarDisappearing", 16, (uint)NAVIGATION_BAR_ANIMATION_TIME, Easing.CubicInOut, (v, c) =>
        {
            this.IsVisible = false;
            // Pinning the height to 0 is what lets AnimateIn's check pass and grow from 0 later.
            BottomNavigationBarRow.Height = 0;
        });
    }

    private bool isItemTapped = false;
    /// <summary>
    /// The flag drops taps that arrive while a page is still opening; finally clears it even if
    /// opening throws.
    /// </summary>
    private async void Item_Tapped(BottomNavigationBarItemViewModel selectedItem)
    {
        if (isItemTapped)
            return;

        try
        {
            isItemTapped = true;

            foreach (var item in items)
            {
                item.IsActive = item == selectedItem;
            }
            // Yields once so the active state change is applied before the page swap begins.
            await Task.Delay(1);
            await OpenSubPage(selectedItem.SubPageType);
        }
        finally
        {
            isItemTapped = false;
        }
    }

    private async Task OpenSubPage(Type subPageType)
    {
        if (SubPageContainer == null)
            return;

        var currentSubPage = SubPageContainer.CurrentSubPage;
        // Compared by exact runtime type, so tapping the current tab does nothing.
        var isAlreadyOpen = currentSubPage != null && subPageType == currentSubPage.GetType();

        // Needs a parameterless constructor; a type that is not a BaseSubPage opens nothing.
        if (isAlreadyOpen == false && Activator.CreateInstance(subPageType) is BaseSubPage newSubPage)
        {
            if (currentSubPage != null)
            {
                SubPageContainer.RemoveSubPage(currentSubPage);
                await Task.Delay(10);
            }
            // For the schedule tab, when headset info is viewable but terms are not approved, the
            // headset information page is shown first and told to continue to the schedule.
            if (subPageType == typeof(StimulationScheduleSubPage) && App.AppManager.CanSeeHeadsetInfo() && App.AppManager.HasApprovedTermsOfUse() == false)
            {
                await SubPageContainer.PresentSubPage(new HeadsetInformationSubPage(HeadsetInformationSubPage.NextSubPage.StimulationScheduleSubPage), SubPageTransition.None);
            }
            else
            {
                await SubPageContainer.PresentSubPage(newSubPage, SubPageTransition.None);
            }
        }
    }

    private void UpdateClinicItem()
    {
        // The Contains checks keep repeated loads from duplicating or double-removing the clinic
        // tab, which is always appended last.
        App.AppManager.UserManager.ClinicianClinicConnectionsResponseCacher.LoadResponse((
        clinicConnections, isUpdated) =>
        {
            if (clinicConnections.IsActiveClinician && items.Contains(clinicItem) == false)
            {
                items.Add(clinicItem);
            }
            // If the user is not an active clinician or has been deactivated, remove the clinician item
            else if (!clinicConnections.IsActiveClinician && items.Contains(clinicItem))
            {
                items.Remove(clinicItem);
            }
        });
    }

    public void OnAppResumed()
    {
        // Re-reads clinician status so activation or deactivation while the app was in the
        // background shows on return.
        UpdateClinicItem();
    }
}
