/*
 * Adds a batch of items with one Add notification and a single pair of Count and indexer
 * notifications, instead of a set per item.
 */
using System.Collections.ObjectModel;

namespace Flow.Maui;

public class FasterObservableCollection<T> : ObservableCollection<T>
{
    public void AddRange(IEnumerable<T> enumerable)
    {
        CheckReentrancy();
        int lastIndex = Count;
        // Copying enumerates the input once.
        List<T> newItems = new List<T>(enumerable);
        foreach (T item in newItems)
        {
            Items.Add(item);
        }
        OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Add, newItems, lastIndex));
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
    }
}
