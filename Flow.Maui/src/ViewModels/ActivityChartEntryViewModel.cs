/*
 * Wraps one hourly activity entry (time, free text, depression and mastery scores) as a bindable
 * object for the UI. Each settable property writes its own field through SetProperty, which raises
 * PropertyChanged only when the value really differs. ToModel and DeepCopy both build new objects
 * from the current property values. Neither carries IsSelected over, so a copy always starts
 * unselected.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Flow.Maui.Models;

namespace Flow.Maui.ViewModels;

/// <summary>
/// Class representing a view model to wrap around an <see cref="ActivityChartEntryModel"/>
/// </summary>
public sealed class ActivityChartEntryViewModel : INotifyPropertyChanged
{
    DateTime dateTime;
    int masteryScore;
    int depressionScore;
    bool isSelected;
    string entryText = "";

    /// <summary>
    /// Constructor from an ActivityChartEntryModel
    /// </summary> 
    public ActivityChartEntryViewModel(ActivityChartEntryModel activityChartEntryModel)
    {
        // Values go through the property setters, but no handler can be attached yet inside the
        // constructor, so this only stores them.
        DateTime = activityChartEntryModel.DateTime;
        EntryText = activityChartEntryModel.EntryText;
        DepressionScore = activityChartEntryModel.DepressionScore;
        MasteryScore = activityChartEntryModel.MasteryScore;
    }

    /// <summary>
    /// Private constructor to avoid implicit empty constructor
    /// </summary>
    private ActivityChartEntryViewModel() { }
    /// <summary>
    /// Date and time
    /// </summary>
    public DateTime DateTime
    {
        // Setting DateTime notifies only under the name DateTime; TimeFormatted is worked out on
        // each read and raises no notification of its own.
        get => dateTime;
        set => SetProperty(ref dateTime, value);
    }

    /// <summary>
    /// Time as a string
    /// </summary>
    public string TimeFormatted => DateTime.ToString("HH:mm");

    /// <summary>
    /// Event description
    /// </summary>
    public string EntryText
    {
        get => entryText;
        set => SetProperty(ref entryText, value);
    }

    /// <summary>
    /// Depression score at this time
    /// </summary>
    public int DepressionScore
    {
        get => depressionScore;
        set => SetProperty(ref depressionScore, value);
    }

    /// <summary>
    /// Mastery score at this time
    /// </summary>
    public int MasteryScore
    {
        get => masteryScore;
        set => SetProperty(ref masteryScore, value);
    }

    /// <summary>
    /// True if the item is selected
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }

    /// <summary>
    /// Updates an <see cref="ActivityChartEntryModel"/>
    /// </summary>
    /// <returns>The updated model</returns>
    public ActivityChartEntryModel ToModel()
    {
        // Builds a new model from the current values; the selection state is not part of the
        // result.
        return new ActivityChartEntryModel()
        {
            DateTime = DateTime,
            EntryText = EntryText,
            DepressionScore = DepressionScore,
            MasteryScore = MasteryScore,
        };
    }

    /// <summary>
    /// Triggered when a property is changed
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // The null-conditional call makes raising the event a no-op when nothing is subscribed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Set a property and call the OnPropertyChanged event
    /// </summary>
    /// <param name="storage"></param>
    /// <param name="value"></param>
    /// <param name="propertyName"></param>
    void SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
    {
        // An equal value returns early, so setting MasteryScore from 3 to 3 raises nothing;
        // strings compare by content under the default comparer.
        if (EqualityComparer<T>.Default.Equals(storage, value))
            return;

        storage = value;
        // The field is updated before notifying, so handlers that read the property see the new
        // value.
        OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Returns a deep copy
    /// </summary>
    /// <returns></returns>
    public ActivityChartEntryViewModel DeepCopy() => new ActivityChartEntryViewModel()
    {
        DateTime = DateTime,
        EntryText = EntryText,
        DepressionScore = DepressionScore,
        MasteryScore = MasteryScore,
    };
}
