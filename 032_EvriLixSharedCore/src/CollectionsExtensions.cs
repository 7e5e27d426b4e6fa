using System;
using System.Collections.Generic;

namespace EvriLix.Shared.Core;

public static class CollectionsExtensions
{
    /// <summary>
    /// Maps an array of <typeparamref name="TSource"/> to an array of <typeparamref name="TDest"/> using <paramref name="mapper"/>.
    /// </summary>
    /// <returns>An array of <typeparamref name="TDest"/></returns>
    public static TDest[] SelectToArray<TSource, TDest>(this TSource[] items, Func<TSource, TDest> mapper)
    {
        var results = new TDest[items.Length];

        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            results[i] = mapper(item);
        }

        return results;
    }

    /// <summary>
    /// Maps an <see cref="IReadOnlyList{T}"/> of <typeparamref name="TSource"/> to an array of <typeparamref name="TDest"/> using <paramref name="mapper"/>.
    /// </summary>
    /// <returns>An array of <typeparamref name="TDest"/></returns>
    public static TDest[] SelectToArray<TSource, TDest>(this IReadOnlyList<TSource> items, Func<TSource, TDest> mapper)
    {
        var results = new TDest[items.Count];

        for (int i = 0; i < items.Count; i++)
        {
            var item = items[i];
            results[i] = mapper(item);
        }

        return results;
    }

    /// <summary>
    /// Maps an <see cref="IReadOnlyCollection{T}"/> of <typeparamref name="TSource"/> to an array of <typeparamref name="TDest"/> using <paramref name="mapper"/>.
    /// </summary>
    /// <returns>An array of <typeparamref name="TDest"/></returns>
    public static TDest[] SelectToArray<TSource, TDest>(this IReadOnlyCollection<TSource> items, Func<TSource, TDest> mapper)
    {
        var results = new TDest[items.Count];

        var index = 0;
        foreach (var item in items)
            results[index++] = mapper(item);

        return results;
    }

    /// <summary>
    /// Removes the elements matching the <paramref name="predicate"/>, calling <paramref name="action"/> for each removal. If <paramref name="predicate"/> is fulfilled <paramref name="action"/> is called before the item is removed.
    /// </summary>
    /// <returns>The number of elements removed from the list.</returns>
    public static int RemoveAll<T>(this List<T> list, Predicate<T> predicate, Action<T> action)
    {
        return list.RemoveAll(item =>
        {
            if (predicate(item))
            {
                action(item);
                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// Get a subset of the items in the given array centered on the target item, excluding the target item itself.
    /// Up to <paramref name="rangeLength"/> items are taken on either side of the target item.
    /// </summary>
    /// <param name="rangeLength">How many items to take on either side of the target item; 50 by default.</param>
    /// <returns>T[] </returns>
    public static T[] GetSurroundingItems<T>(this T[] array, T target, int rangeLength = 50)
    {
        var targetIndex = Array.IndexOf(array, target);

        if (targetIndex == -1)
        {
            // Target not found
            return Array.Empty<T>();
        }

        var start = Math.Max(0, targetIndex - rangeLength);
        var itemsBefore = targetIndex - start;

        var end = targetIndex + 1;
        var itemsAfter = Math.Min(rangeLength, array.Length - end);

        var surroundingItems = new T[itemsBefore + itemsAfter];
        array.AsSpan().Slice(start, itemsBefore).CopyTo(surroundingItems);
        array.AsSpan().Slice(end, itemsAfter).CopyTo(surroundingItems.AsSpan(itemsBefore));

        return surroundingItems;
    }

    /// <summary>
    /// Removes the first element matching the <paramref name="predicate"/>, calling <paramref name="action"/> for item removal. If <paramref name="predicate"/> is fulfilled <paramref name="action"/> is called before the item is removed.
    /// </summary>
    /// <returns>True if the item was removed, false otherwise.</returns>
    public static bool Remove<T>(this List<T> list, Predicate<T> predicate, Action<T> action)
    {
        int index = list.FindIndex(i => predicate(i));
        if (index >= 0)
        {
            T item = list[index];
            action(item);
            list.RemoveAt(index);
            return true;
        }

        return false;
    }
}
