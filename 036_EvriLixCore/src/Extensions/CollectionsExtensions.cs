using System;
using System.Collections.Generic;

namespace EvriLix.Core.Extensions
{
    public static class CollectionsExtensions
    {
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
    }
}
