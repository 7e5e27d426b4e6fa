/*
 * Adds set-style filters that match two sequences of different element types through a
 * caller-supplied predicate instead of equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriLix.Core.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<TSource> Except<TSource, VSource>(
            this IEnumerable<TSource> first,
            IEnumerable<VSource> second,
            Func<TSource, VSource, bool> comparer)
        {
            // Keeps the items of first that no element of second matches, and second is enumerated
            // in full once for each item.
            return first.Where(f => second.Count(s => comparer(f, s)) == 0);
        }

        public static IEnumerable<TSource> Intersect<TSource, VSource>(
            this IEnumerable<TSource> first,
            IEnumerable<VSource> second,
            Func<TSource, VSource, bool> comparer)
        {
            // Keeps the items that match exactly one element of second, so an item matching two or
            // more elements is dropped.
            return first.Where(f => second.Count(s => comparer(f, s)) == 1);
        }

        public static IEnumerable<TSource> Contains<TSource, VSource>(
            this IEnumerable<TSource> first,
            IEnumerable<VSource> second,
            Func<TSource, VSource, bool> comparer)
        {
            return first.Where(f => second.FirstOrDefault(s => comparer(f, s)) != null);
        }
    }
}
