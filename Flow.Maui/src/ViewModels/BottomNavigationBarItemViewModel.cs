/*
 * Holds the state of one bottom navigation bar item: title, active and inactive images, the
 * sub-page type it opens, width and active flag. Property setters raise change notifications for
 * bindings. Tapping goes through ItemTappedCommand, which raises Tapped with the item itself so
 * one listener can serve every item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;

namespace Flow.Maui.ViewModels
{
    public class BottomNavigationBarItemViewModel : ObservableObject
    {
        public string Title { get; set; } = "";
        public string ActiveImage { get; set; } = "";
        public string InactiveImage { get; set; } = "";
        /// <summary>
        /// Defaults to the home sub-page when no type is set.
        /// </summary>
        public Type SubPageType { get; set; } = typeof(SubPages.HomeSubPage);

        private bool isActive = true;
        private double itemWidth = 0.0;

        public double ItemWidth
        {
            get { return itemWidth; }
            set
            {
                if (SetProperty(ref itemWidth, value))
                {
                    OnPropertyChanged("ItemWidth");
                }
            }
        }

        public bool IsActive
        {
            get { return isActive; }

            set
            {
                if (SetProperty(ref isActive, value))
                {
                    // IsInactive is derived from IsActive and has no setter, so its change must be
                    // raised here or bindings to it would show stale state.
                    OnPropertyChanged("IsInactive");
                }
            }
        }

        public bool IsInactive
        {
            get { return !IsActive; }
        }

        public delegate void ItemTappedEventHandler(BottomNavigationBarItemViewModel selectedItem);
        public event ItemTappedEventHandler Tapped;

        public ICommand ItemTappedCommand { get; set; }

        public BottomNavigationBarItemViewModel()
        {
            // The command is always executable; it only forwards the tap to Tapped subscribers,
            // and does nothing when there are none.
            ItemTappedCommand = new Command(OnItemTappedCommand, () => true);
        }

        void OnItemTappedCommand()
        {
            Tapped?.Invoke(this);
        }
    }
}
