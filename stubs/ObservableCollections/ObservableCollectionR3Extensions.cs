// Stand-in for the ObservableCollections library's R3 half (no registry serves it): the change
// streams of collections and views, written from the callers' use of them.
// Declared in namespace R3, as the library does, so that the callers that import R3 alone find them.
using System;
using System.Collections.Specialized;
using ObservableCollections;

namespace R3;

public readonly record struct CollectionAddEvent<T>(int Index, T Value);

public readonly record struct CollectionRemoveEvent<T>(int Index, T Value);

public readonly record struct CollectionReplaceEvent<T>(int Index, T OldValue, T NewValue);

public static class ObservableCollectionR3Extensions
{
    public static Observable<NotifyCollectionChangedEventArgs<T>> ObserveChanged<T>(this IObservableCollection<T> source) =>
        Changes<T, NotifyCollectionChangedEventArgs<T>>(source.SyncRoot, h => source.CollectionChanged += h, h => source.CollectionChanged -= h,
            static (observer, e) => observer.OnNext(e));

    public static Observable<CollectionAddEvent<T>> ObserveAdd<T>(this IObservableCollection<T> source) =>
        Changes<T, CollectionAddEvent<T>>(source.SyncRoot, h => source.CollectionChanged += h, h => source.CollectionChanged -= h, OnAdd);

    public static Observable<CollectionAddEvent<(T Value, TView View)>> ObserveAdd<T, TView>(this ISynchronizedView<T, TView> source) =>
        Changes<(T Value, TView View), CollectionAddEvent<(T Value, TView View)>>(source.SyncRoot, h => source.ViewChanged += h, h => source.ViewChanged -= h, OnAdd);

    public static Observable<CollectionRemoveEvent<T>> ObserveRemove<T>(this IObservableCollection<T> source) =>
        Changes<T, CollectionRemoveEvent<T>>(source.SyncRoot, h => source.CollectionChanged += h, h => source.CollectionChanged -= h,
            static (observer, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Remove) return;
                for (int i = 0; i < e.OldItems.Count; i++) observer.OnNext(new(e.OldStartingIndex < 0 ? -1 : e.OldStartingIndex + i, e.OldItems[i]));
            });

    public static Observable<CollectionReplaceEvent<T>> ObserveReplace<T>(this IObservableCollection<T> source) =>
        Changes<T, CollectionReplaceEvent<T>>(source.SyncRoot, h => source.CollectionChanged += h, h => source.CollectionChanged -= h,
            static (observer, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Replace) observer.OnNext(new(e.NewStartingIndex, e.OldItem, e.NewItem));
            });

    /// <summary>The count after each change that altered it; first the current count when <paramref name="notifyCurrentCount"/> is set.</summary>
    public static Observable<int> ObserveCountChanged<T>(this IObservableCollection<T> source, bool notifyCurrentCount = false) =>
        CountChanges<T>(source.SyncRoot, h => source.CollectionChanged += h, h => source.CollectionChanged -= h, () => source.Count, notifyCurrentCount);

    public static Observable<int> ObserveCountChanged<T, TView>(this ISynchronizedView<T, TView> source, bool notifyCurrentCount = false) =>
        CountChanges<(T Value, TView View)>(source.SyncRoot, h => source.ViewChanged += h, h => source.ViewChanged -= h, () => source.Count, notifyCurrentCount);

    private static void OnAdd<T>(Observer<CollectionAddEvent<T>> observer, NotifyCollectionChangedEventArgs<T> e)
    {
        if (e.Action != NotifyCollectionChangedAction.Add) return;
        for (int i = 0; i < e.NewItems.Count; i++) observer.OnNext(new(e.NewStartingIndex < 0 ? -1 : e.NewStartingIndex + i, e.NewItems[i]));
    }

    private static Observable<int> CountChanges<T>(
        object syncRoot,
        Action<NotifyCollectionChangedEventHandler<T>> add,
        Action<NotifyCollectionChangedEventHandler<T>> remove,
        Func<int> count,
        bool notifyCurrentCount) =>
        Observable.Create<int>(observer =>
        {
            int last = 0;
            NotifyCollectionChangedEventHandler<T> handler = (in NotifyCollectionChangedEventArgs<T> _) =>
            {
                int now = count();
                if (now != last)
                {
                    last = now;
                    observer.OnNext(now);
                }
            };
            lock (syncRoot)
            {
                last = count();
                if (notifyCurrentCount) observer.OnNext(last);
                add(handler);
            }

            return Disposable.Create(() => remove(handler));
        });

    private static Observable<TEvent> Changes<T, TEvent>(
        object syncRoot,
        Action<NotifyCollectionChangedEventHandler<T>> add,
        Action<NotifyCollectionChangedEventHandler<T>> remove,
        Action<Observer<TEvent>, NotifyCollectionChangedEventArgs<T>> onChange) =>
        Observable.Create<TEvent>(observer =>
        {
            NotifyCollectionChangedEventHandler<T> handler = (in NotifyCollectionChangedEventArgs<T> e) => onChange(observer, e);
            lock (syncRoot) add(handler);
            return Disposable.Create(() => remove(handler));
        });
}
