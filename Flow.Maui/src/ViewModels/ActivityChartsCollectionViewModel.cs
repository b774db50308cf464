/*
 * Drives a day-by-day activity chart: it loads one day's 24 hourly entries from
 * ActivityChartsDatabase into CurrentDayActivities, tracks a single selected entry, and steps to
 * the previous or next day through commands. Each step first saves the shown day and clears
 * isDayLoaded. LoadDay then sets the dates, refills the collection, picks the noon entry to scroll
 * to and clears the selection before setting isDayLoaded again. A deep-copied snapshot of the last
 * loaded or saved entries lets a save tell whether any entry text changed and report it to the
 * tracking manager. Initialize must run first, since it opens the database and loads today.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Flow.Maui.Utils;
using Flow.Maui.Localization;
using Flow.Maui.Database;
using Flow.Maui.Models;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace Flow.Maui.ViewModels;

/// <summary>
/// Class that represents a dsystem activity chart view model
/// </summary>
public sealed class ActivityChartsCollectionViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Starts at today; the constructor sets it again through SetDates so that CurrentDayString is
    /// filled in too.
    /// </summary>
    DateTime currentDay = DateTime.Today;
    string currentDayString = "";
    bool isCurrentDayInPast;
    bool isItemSelected;
    ActivityChartEntryViewModel? selectedItem = null;
    ActivityChartEntryViewModel? elementToScrollTo = null;
    bool isDayLoaded;
    /// <summary>
    /// Entries as last read from or written to the database; HasUserChangedSomeText compares the
    /// live entries against them.
    /// </summary>
    List<ActivityChartEntryViewModel>? currentDayActivitiesInDatabase;
    /// <summary>
    /// Scoped to the current user's id, which may be null when there is no current user; it is
    /// created as a field initializer, so it exists before the constructor body runs.
    /// </summary>
    readonly ActivityChartsDatabase database = new ActivityChartsDatabase(App.AppManager.UserManager.CurrentUser?.Id);

    /// <summary>
    /// A loaded day must hold exactly one entry per hour; LoadCurrentDayActivities throws
    /// otherwise, and both commands need this count to be enabled.
    /// </summary>
    const int numberOfEntriesInADay = 24;
    /// <summary>
    /// The current day of the activity chart
    /// </summary>
    public DateTime CurrentDay
    {
        get => currentDay;
        private set
        {
            currentDay = value;
            // CurrentDay itself raises no notification; the UI sees the change through
            // CurrentDayString, which holds the weekday name followed by day/month in the current
            // UI culture.
            CurrentDayString = currentDay.Date.ToString("dddd dd/MM", LangUtils.GetCurrentUiCulture()).FirstCharToUpper();
        }
    }

    /// <summary>
    /// The current day as a string
    /// </summary>
    public string CurrentDayString
    {
        get => currentDayString;
        set => SetProperty(ref currentDayString, value);
    }

    /// <summary>
    /// Collection of the Acyivity Chart entry view models of the current day
    /// </summary>
    public ObservableCollection<ActivityChartEntryViewModel> CurrentDayActivities { get; set; } = new();

    /// <summary>
    /// Triggered when a property is changed
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// True if an ActivityChartEntryViewModel is selected by the user
    /// </summary>
    public bool IsItemSelected
    {
        get => isItemSelected;
        set => SetProperty(ref isItemSelected, value);
    }

    /// <summary>
    /// True if the current day is in the past
    /// </summary>
    public bool IsCurrentDayInPast
    {
        get => isCurrentDayInPast;
        set => SetProperty(ref isCurrentDayInPast, value);
    }

    /// <summary>
    /// Goes to the next day and loads it
    /// </summary>
    public ICommand NextDayCommand { get; set; }

    /// <summary>
    /// Returns to previous day and loads it
    /// </summary>
    public ICommand PreviousDayCommand { get; set; }

    /// <summary>
    /// The selected item
    /// </summary>
    public ActivityChartEntryViewModel? SelectedItem
    {
        get => selectedItem;
        set
        {
            // The old entry is unflagged before the swap and the new one flagged after it, so at
            // most one entry has IsSelected true; assigning null only clears the old flag and sets
            // IsItemSelected to false.
            if (selectedItem is not null)
            {
                selectedItem.IsSelected = false;
            }
            SetProperty(ref selectedItem, value);
            IsItemSelected = selectedItem is not null;
            if (selectedItem is not null)
            {
                selectedItem.IsSelected = true;
            }
        }
    }

    /// <summary>
    /// The element to scroll to
    /// </summary>
    public ActivityChartEntryViewModel? ElementToScrollTo
    {
        get => elementToScrollTo;
        set => SetProperty(ref elementToScrollTo, value);
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public ActivityChartsCollectionViewModel()
    {
        SetDates(DateTime.Today);

        // The day is saved before isDayLoaded is cleared, because SaveDay does nothing when no day
        // is loaded; the command can run only while a full 24-entry day is loaded.
        PreviousDayCommand = new Command(() =>
            {
                SaveDay();
                isDayLoaded = false;
                var day = CurrentDay.AddDays(-1);
                LoadDay(day);
            },
            () => isDayLoaded && CurrentDayActivities.Count == numberOfEntriesInADay);

        // It also needs the shown day to be before today, so stepping forward stops at today.
        NextDayCommand = new Command(() =>
        {
            SaveDay();
            isDayLoaded = false;
            var day = CurrentDay.AddDays(1);
            LoadDay(day);
        },
            () => IsCurrentDayInPast && isDayLoaded && CurrentDayActivities.Count == numberOfEntriesInADay);
    }

    /// <summary>
    /// Initializes the view model
    /// </summary>
    public void Initialize()
    {
        // The database has to be ready before LoadDay reads or creates the day; isDayLoaded is
        // cleared so a failing load leaves the view model unloaded.
        database.Init();
        isDayLoaded = false;
        LoadDay(DateTime.Today);
    }

    /// <summary>
    /// Saves the current day to the database
    /// </summary>
    public void SaveDay()
    {
        // Nothing is written before Initialize or while a day is changing, which also keeps
        // HasUserChangedSomeText off a collection that may not hold 24 entries.
        if (!isDayLoaded)
        {
            return;
        }
        // The whole day is written from the current entries on every call, whether or not anything
        // changed.
        database.AddActivityChartDay(new ActivityChartDayModel(CurrentDayActivities.ToList()));

        // Track if user changed a text of a line in the activity chart
        if (HasUserChangedSomeText())
        {
            // Tracking runs only when some entry text differs from the snapshot; changes to scores
            // alone are not reported.
            App.AppManager.TrackingManager.TrackUpdatedDayInActivityChart(CurrentDay);
        }
        // Refreshing the snapshot after saving means a second save with no new edits reports no
        // text change.
        currentDayActivitiesInDatabase = CurrentDayActivities.Select(viewModel => viewModel.DeepCopy()).ToList();
    }
    #region Private methods

    /// <summary>
    /// Loads a day into the view model
    /// </summary>
    /// <param name="day">The day to load</param>
    void LoadDay(DateTime day)
    {
        // Dates come first so that the collection and the scroll target belong to the new day;
        // isDayLoaded turns true only if loading does not throw, so after a failed load the
        // commands stay disabled and SaveDay stays a no-op.
        SetDates(day);
        LoadCurrentDayActivities(day);
        ElementToScrollTo = GetElementToScrollTo(day);
        SelectedItem = null;
        isDayLoaded = true;
    }

    /// <summary>
    /// Get the element of the given day that should be scrolled to
    /// </summary>
    /// <param name="day">The day to work on</param>
    /// <returns>The element to scroll to</returns>
    ActivityChartEntryViewModel GetElementToScrollTo(DateTime day)
    {
        // We just take the element at noon
        return CurrentDayActivities.First(activity => activity.DateTime.Hour == 12);
    }

    /// <summary>
    ///  Loads the current day activities
    /// </summary>
    /// <param name="day">The current day</param>
    void LoadCurrentDayActivities(DateTime day)
    {
        ActivityChartDayModel? activityChartDayModel;
        try
        {
            // A day missing from the database surfaces as KeyNotFoundException; a new day is then
            // built with CreateInstance and stored at once, so the next read finds it.
            activityChartDayModel = database.GetActivityChartDay(day);
        }
        catch (KeyNotFoundException)
        {
            activityChartDayModel = ActivityChartDayModel.CreateInstance(day);
            database.AddActivityChartDay(activityChartDayModel);
        }

        CurrentDayActivities.Clear();
        // If the database returns null, the collection stays empty, and the 24-entry check below
        // then throws.
        activityChartDayModel?.DayActivities.ForEach(
            activity => CurrentDayActivities.Add(
                new ActivityChartEntryViewModel(activity)));

        // Taken from the freshly loaded entries, so later comparisons are made against what the
        // database held.
        currentDayActivitiesInDatabase = CurrentDayActivities.Select(viewModel => viewModel.DeepCopy()).ToList();
        // It is thrown after the collection is filled, so the wrong-sized day is still shown,
        // while LoadDay never sets isDayLoaded.
        if (CurrentDayActivities.Count != numberOfEntriesInADay)
            throw new Exception($"CurrentDayActivities has {CurrentDayActivities.Count}");
    }

    /// <summary>
    /// Sets the dates
    /// </summary>
    /// <param name="day">The day</param>
    void SetDates(DateTime day)
    {
        CurrentDay = day;
        // Compares the field just set with today's midnight; yesterday, for example, counts as
        // past, which makes NextDayCommand available.
        IsCurrentDayInPast = currentDay < DateTime.Today;
    }

    void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Compares if the texts of the current day activities is equal with a copy of the texts of the current day
    /// </summary>
    /// <returns></returns>
    private bool HasUserChangedSomeText()
    {
        // Indexes 0 to 23 in both lists, which a loaded day guarantees; if there is no snapshot,
        // each text is compared against null.
        for (int i = 0; i < numberOfEntriesInADay; i++)
        {
            if (CurrentDayActivities[i].EntryText != currentDayActivitiesInDatabase?[i].EntryText)
            {
                return true;
            }
        }
        return false;
    }

    void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null!)
    {
        // An equal value returns without notifying, so reloading the same day string raises no
        // change.
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return;

        storage = value;
        OnPropertyChanged(propertyName);
    }
    #endregion
}
