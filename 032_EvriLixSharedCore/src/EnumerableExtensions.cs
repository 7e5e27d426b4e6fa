using System;
using System.Collections.Generic;

namespace EvriLix.Shared.Core;

public static class EnumerableExtensions
{
    /// <summary>
    /// Splits <see cref="IEnumerable{T}"/> into :, Items that match the <paramref name="predicate"/>, and items that don't.
    /// </summary>
    public static (T[] Matching, T[] Remaining) Split<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
    {
        var matching = new List<T>();
        var remaining = new List<T>();
           
        foreach (var item in enumerable)
        {
            if (predicate(item))
            {
                matching.Add(item);
            }
            else
            {
                remaining.Add(item);
            }
        }

        return (matching.ToArray(), remaining.ToArray());
    }

    /// <summary>
    /// Gets index of an item matching certain criteria
    /// </summary>
    public static int IndexOfBy<T>(this IList<T> list, Func<T, bool> predicate)
    {
        for (var i = 0; i < list.Count; i++)
        {
            if (predicate(list[i]))
                return i;
        }

        return -1;
    }
}
