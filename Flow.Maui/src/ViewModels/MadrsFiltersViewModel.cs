/*
 * Keeps the on/off state of ten chart filters (one overall score and nine symptom items) and keeps
 * the overall filter on exactly when no item is on. A tap comes in through ToggleFilterCommand and
 * flips one bindable property. Every setter passes through SetFilterProperty, which raises
 * PropertyChanged and then rebalances the overall filter, calling back into the setters until a
 * value stops changing. After each tap, FiltersChanged is raised once. A timer restarted on every
 * tap sends the active set to tracking only after 500 ms without further taps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Flow.Maui.ViewModels
{
    public class MadrsFiltersViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds only filters that have been set. A missing key reads as off through
        /// GetValueOrDefault.
        /// </summary>
        private readonly Dictionary<Filter, bool> activeFilters = new();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread by default, so
        /// SendTrackingEvent moves its work onto the UI thread.
        /// </summary>
        private readonly System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Debounce interval in milliseconds, used as the timer's Interval.
        /// </summary>
        private const int TRACKING_DELAY = 500;

        public MadrsFiltersViewModel()
        {
            // Written straight into the dictionary rather than through the setter, so no
            // PropertyChanged is raised for the starting state.
            activeFilters[Filter.Total] = true;

            ToggleFilterCommand = new Command<Filter>(ToggleFilter);
            InitializeTimer();
        }

        /// <summary>
        /// Every Filter value has an entry here. A new enum member without one makes GetColor throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Filter, string> questionColors = new()
        {
            { Filter.Total, "MadrsScreenDarkColor" },
            { Filter.Mood, "MadrsMoodColor" },
            { Filter.FeelingsOfUnease, "MadrsFeelingsOfUneaseColor" },
            { Filter.Sleep, "MadrsSleepColor" },
            { Filter.Appetite, "MadrsAppetiteColor" },
            { Filter.AbilityToConcentrate, "MadrsAbilityToConcentrateColor" },
            { Filter.Initiative, "MadrsInitiativeColor" },
            { Filter.EmotionalInvolvement, "MadrsEmotionalInvolvementColor" },
            { Filter.Pessimism, "MadrsPessimismColor" },
            { Filter.ZestForLife, "MadrsZestForLifeColor" }
        };

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action FiltersChanged;

        public enum Filter
        {
            Total,
            Mood,
            FeelingsOfUnease,
            Sleep,
            Appetite,
            AbilityToConcentrate,
            Initiative,
            EmotionalInvolvement,
            Pessimism,
            ZestForLife
        }

        /// <summary>
        /// Enum.GetValues yields members in ascending value order, so Total comes first.
        /// </summary>
        public IEnumerable<Filter> AllFilters => Enum.GetValues(typeof(Filter)).Cast<Filter>();

        /// <summary>
        /// Each of these properties reads through GetValueOrDefault and writes through
        /// SetFilterProperty. CallerMemberName supplies the property's own name for the change
        /// notification.
        /// </summary>
        public bool IsTotalFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Total);
            set => SetFilterProperty(Filter.Total, value);
        }

        public bool IsMoodFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Mood);
            set => SetFilterProperty(Filter.Mood, value);
        }

        public bool IsFeelingsOfUneaseFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.FeelingsOfUnease);
            set => SetFilterProperty(Filter.FeelingsOfUnease, value);
        }

        public bool IsSleepFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Sleep);
            set => SetFilterProperty(Filter.Sleep, value);
        }

        public bool IsAppetiteFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Appetite);
            set => SetFilterProperty(Filter.Appetite, value);
        }

        public bool IsAbilityToConcentrateFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.AbilityToConcentrate);
            set => SetFilterProperty(Filter.AbilityToConcentrate, value);
        }

        public bool IsInitiativeFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Initiative);
            set => SetFilterProperty(Filter.Initiative, value);
        }

        public bool IsEmotionalInvolvementFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.EmotionalInvolvement);
            set => SetFilterProperty(Filter.EmotionalInvolvement, value);
        }

        public bool IsPessimismFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.Pessimism);
            set => SetFilterProperty(Filter.Pessimism, value);
        }

        public bool IsZestForLifeFilterActive
        {
            get => activeFilters.GetValueOrDefault(Filter.ZestForLife);
            set => SetFilterProperty(Filter.ZestForLife, value);
        }

        /// <summary>
        /// Returns the backing dictionary itself rather than a copy, so holders of it see later
        /// toggles.
        /// </summary>
        public Dictionary<Filter, bool> ActiveFilters => activeFilters;

        public ICommand ToggleFilterCommand { get; set; }

        public string GetColor(Filter filter) => questionColors[filter];

        private void ToggleFilter(Filter filter)
        {
            // Restarting on every tap means a burst of taps produces one tracking event, 500 ms
            // after the last tap.
            ResetTimerAfterTap();

            switch (filter)
            {
                case Filter.Total:
                    IsTotalFilterActive = !IsTotalFilterActive;
                    break;
                case Filter.Mood:
                    IsMoodFilterActive = !IsMoodFilterActive;
                    break;
                case Filter.FeelingsOfUnease:
                    IsFeelingsOfUneaseFilterActive = !IsFeelingsOfUneaseFilterActive;
                    break;
                case Filter.Sleep:
                    IsSleepFilterActive = !IsSleepFilterActive;
                    break;
                case Filter.Appetite:
                    IsAppetiteFilterActive = !IsAppetiteFilterActive;
                    break;
                case Filter.AbilityToConcentrate:
                    IsAbilityToConcentrateFilterActive = !IsAbilityToConcentrateFilterActive;
                    break;
                case Filter.Initiative:
                    IsInitiativeFilterActive = !IsInitiativeFilterActive;
                    break;
                case Filter.EmotionalInvolvement:
                    IsEmotionalInvolvementFilterActive = !IsEmotionalInvolvementFilterActive;
                    break;
                case Filter.Pessimism:
                    IsPessimismFilterActive = !IsPessimismFilterActive;
                    break;
                case Filter.ZestForLife:
                    IsZestForLifeFilterActive = !IsZestForLifeFilterActive;
                    break;
                default:
                    break;
            }

            // Raised only after the setter and all nested rebalancing have returned, so listeners
            // see the settled state. A value not listed in the switch still restarts the timer and
            // raises this.
            FiltersChanged?.Invoke();
        }

        private void SetFilterProperty(Filter filter, bool value, [CallerMemberName] string propertyName = null)
        {
            // This early return on an unchanged value is what ends the recursion between the
            // setters, this method and EnableOrDisableTotalFilter.
            if (activeFilters.GetValueOrDefault(filter) == value)
                return;

            activeFilters[filter] = value;
            OnPropertyChanged(propertyName);

            // Example: Mood and Sleep are on and Total is tapped. Total turns on, and clearing
            // Mood triggers a rebalance that sets Total false while Sleep is still on. Clearing
            // Sleep then sets Total true again, so the final state is Total alone.
            if (filter == Filter.Total && value)
            {
                TurnOffAllOtherFilters();
            }

            // Runs after every change. Turning Mood on while Total is on sets Total false. Turning
            // Total off with no item on is immediately undone, which raises a second
            // PropertyChanged for Total.
            EnableOrDisableTotalFilter();
        }

        /// <summary>
        /// Goes through the setters so each cleared item raises PropertyChanged. Items already off
        /// return early without notifying.
        /// </summary>
        private void TurnOffAllOtherFilters()
        {
            IsMoodFilterActive                 = false;
            IsFeelingsOfUneaseFilterActive     = false;
            IsSleepFilterActive                = false;
            IsAppetiteFilterActive             = false;
            IsAbilityToConcentrateFilterActive = false;
            IsInitiativeFilterActive           = false;
            IsEmotionalInvolvementFilterActive = false;
            IsPessimismFilterActive            = false;
            IsZestForLifeFilterActive          = false;
        }

        private void EnableOrDisableTotalFilter()
        {
            // Keys never set are absent from the dictionary, so they count as off.
            bool hasAnotherFilterActive = false;

            foreach (var filter in activeFilters)
                if (filter.Key != Filter.Total)
                    hasAnotherFilterActive = hasAnotherFilterActive || filter.Value;

            IsTotalFilterActive = !hasAnotherFilterActive;
        }

        private void SendTrackingEvent(object sender, ElapsedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (activeFilters.Count > 0)
                {
                    // Takes only entries whose value is true. Filters that were switched back off stay
                    // in the dictionary but are left out.
                    List<Filter> filtersToTrack = activeFilters.Where(filter => filter.Value)
                                                               .Select(filter => filter.Key)
                                                               .ToList();

                    App.AppManager.TrackingManager.TrackMadrsFiltersChanged(filtersToTrack);
                }
            });
        }

        private void InitializeTimer()
        {
            // AutoReset is off, so the report is sent once per restart instead of every 500 ms.
            timer.AutoReset = false;
            timer.Interval = TRACKING_DELAY;
            timer.Elapsed += SendTrackingEvent;
        }

        private void ResetTimerAfterTap()
        {
            // Stop followed by Start begins the full interval again, pushing back a pending report
            // instead of firing it.
            timer.Stop();
            timer.Start();
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
