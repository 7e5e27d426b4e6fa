using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Core.Functional.Aggregation
{
    /// <summary>
    /// What a <see cref="BatchAggregator{T}"/> hands its items to: one item alone, or all the items
    /// that came in within the same delay.
    /// </summary>
    public interface IBatchAggregatorCallback<in T>
    {
        Task SingleItemCallback(T item);

        Task ItemBatchCallback(T[] items);
    }

    /// <summary>
    /// Collects items: the first one starts a delay, and when it has passed every item that came in
    /// meanwhile goes to the callback at once, in arrival order. Once disposed, nothing more goes
    /// to the callback.
    /// </summary>
    public class BatchAggregator<T> : IDisposable
    {
        private readonly IBatchAggregatorCallback<T> _callback;
        private readonly TimeSpan _delay;
        private readonly object _sync = new object();
        private readonly List<T> _items = new List<T>();
        private bool _flushScheduled;
        private bool _disposed;

        public BatchAggregator(IBatchAggregatorCallback<T> callback, TimeSpan delay)
        {
            _callback = callback;
            _delay = delay;
        }

        /// <summary>
        /// Queues the item; the returned task completes once it is queued, not once it is handled.
        /// </summary>
        public Task ProcessItem(T item)
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return Task.CompletedTask;
                }

                _items.Add(item);
                if (_flushScheduled)
                {
                    return Task.CompletedTask;
                }

                _flushScheduled = true;
            }

            _ = FlushAfterDelay();
            return Task.CompletedTask;
        }

        private async Task FlushAfterDelay()
        {
            await Task.Delay(_delay).ConfigureAwait(false);

            T[] batch;
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                batch = _items.ToArray();
                _items.Clear();
                _flushScheduled = false;
            }

            if (batch.Length == 1)
            {
                await _callback.SingleItemCallback(batch[0]).ConfigureAwait(false);
            }
            else
            {
                await _callback.ItemBatchCallback(batch).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _items.Clear();
            }
        }
    }
}
