/*
 * Takes an array snapshot of a SynchronizedCollection while holding its SyncRoot lock, so the
 * collection's own locked operations cannot change it during the copy. The second method then
 * copies that snapshot into an array of a base type TDest.
 */
using System;
using System.Collections.Generic;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Extensions
{
    public static class SynchronizedCollectionExtensions
    {
        public static T[] ToArrayThreadSafe<T>(this SynchronizedCollection<T> collection)
        {
            Guard.NotNull(collection, nameof(collection));

            lock (collection.SyncRoot)
            {
                T[] arr = new T[collection.Count];
                collection.CopyTo(arr, 0);

                return arr;
            }
        }

        public static TDest[] CastToArrayThreadSafe<TSrc, TDest>(this SynchronizedCollection<TSrc> collection)
            where TSrc
            : TDest
        {
            Guard.NotNull(collection, nameof(collection));

            // Count is read inside the lock, so the copy matches one consistent state.
            TSrc[] src;

            lock (collection.SyncRoot)
            {
                src = new TSrc[collection.Count];
                collection.CopyTo(src, 0);
            }

            // The widening copy runs after the lock is released. The TSrc : TDest constraint makes
            // every element assignable to TDest.
            TDest[] dest = new TDest[src.Length];

            src.CopyTo(dest, 0);

            return dest;
        }
    }
}
