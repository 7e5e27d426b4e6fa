/*
 * Observable collection that can swap its whole contents at once, raising a single Reset
 * notification instead of one Add event per item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EvriLix.UI.Collections;

public class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public ObservableRangeCollection()
    {
    }

    public ObservableRangeCollection(List<T> collection) : base(collection)
    {
    }

    public void ReplaceRange(List<T> collection)
    {
        ArgumentNullException.ThrowIfNull(collection);
        
        CheckReentrancy();

        // Count is compared before clearing, so a Count change is raised only when the new list
        // differs in size.
        var countChanged = collection.Count != Items.Count;

        Items.Clear();

        foreach (var item in collection)
        {
            Items.Add(item);
        }

        if (countChanged)
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));

        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
