using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EvriLix.Core.Extensions
{
    public static class CollectionsExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Maps each item into a new array of the same length and order.
        /// </summary>
        public static TDest[] SelectToArray<TSource, TDest>(this TSource[] items, Func<TSource, TDest> mapper)
        {
            var result = new TDest[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                result[i] = mapper(items[i]);
            }

            return result;
        }

        public static TDest[] SelectToArray<TSource, TDest>(this IReadOnlyCollection<TSource> items, Func<TSource, TDest> mapper)
        {
            var result = new TDest[items.Count];
            int i = 0;
            foreach (TSource item in items)
            {
                result[i++] = mapper(item);
            }

            return result;
        }

        /// <summary>
        /// Removes in place every item that the predicate matches; gives how many went.
        /// </summary>
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }

        /// <summary>
        /// Adds the items in their order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds each pair whose key is not there yet; a key already there keeps its value.
        /// </summary>
        public static void AddRange<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
            {
                dictionary.TryAdd(item.Key, item.Value);
            }
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
            {
                dictionary.TryAdd(item.Key, item.Value);
            }
        }

        /// <summary>
        /// ToArray that takes a null sequence as an empty one.
        /// </summary>
        public static T[] SafeToArray<T>(this IEnumerable<T> items) => items is null ? Array.Empty<T>() : System.Linq.Enumerable.ToArray(items);
    }
}
