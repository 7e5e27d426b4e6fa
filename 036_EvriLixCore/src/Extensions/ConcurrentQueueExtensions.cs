/*
 * Adds a Clear extension to ConcurrentQueue that empties the queue by dequeuing and discarding
 * items until TryDequeue finds nothing left.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Core.Extensions
{
    [SuppressMessage("ReSharper", "UnusedType.Global")]
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            while (queue.TryDequeue(out _))
            {
            }
        }
    }
}
