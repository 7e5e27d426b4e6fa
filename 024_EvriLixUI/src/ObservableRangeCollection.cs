/*
 * Adds ReplaceRange to ObservableCollection. It swaps all contents through the inner Items list,
 * so listeners see one Reset instead of a remove and an add for each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EvriLix.UI;

public class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public ObservableRangeCollection()
        : base()
    {
    }

    public ObservableRangeCollection(List<T> collection)
        : base(collection)
    {
    }

    public void ReplaceRange(List<T> collection)
    {
        ArgumentNullException.ThrowIfNull(collection);

        // Throws if called from inside a CollectionChanged handler while more than one handler is
        // attached.
        CheckReentrancy();
        // Count is compared before clearing; any change in count raises Count.
        var countChanged = collection.Count != Items.Count;

        Items.Clear();

        foreach (var i in collection)
        {
            Items.Add(i);
        }

        if (countChanged)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
        }

        // Replacing three items with three others raises no Count change but still raises Item[]
        // and Reset, because the contents may differ.
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
