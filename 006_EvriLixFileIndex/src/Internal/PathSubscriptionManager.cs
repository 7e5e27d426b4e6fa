using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.FileIndex.Abstract;
using EvriLix.Core.Functional.Synchronization;
using EvriLix.Data.FileIndex;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileIndex.Internal
{
    [AppScope(Scope.TreeView, true)]
    internal class PathSubscriptionManager : IPathSubscriptionManager
    {
        /// <summary>
        /// A single permit serializes every change to the subscription sets and every broadcast
        /// loop across all Lockers. HashSet is not thread safe, and enumerating it while another
        /// call adds or removes a path would throw.
        /// </summary>
        private readonly SemaphoreSlim _broadcastSemaphore = new SemaphoreSlim(1, 1);
        private readonly IPathEventBroadcaster _pathEventBroadcaster;
        /// <summary>
        /// The dictionary itself is concurrent, but the HashSet values are only read or changed
        /// while the semaphore is held.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, HashSet<string>> _subscriptions = new ConcurrentDictionary<Guid, HashSet<string>>();

        public PathSubscriptionManager(IPathEventBroadcaster pathEventBroadcaster)
        {
            _pathEventBroadcaster = pathEventBroadcaster;
        }

        /// <summary>
        /// Subscribe a path to changes in a Locker index.
        /// </summary>
        /// <param name="lockerId">Id of the Locker index to watch.</param>
        /// <param name="relativePath">Path to be subscribed to.</param>
        public async Task Subscribe(Guid lockerId, string relativePath)
        {
            // If two callers race here, TryAdd keeps only the first set, and a path added to the
            // losing set is silently lost.
            if (!_subscriptions.TryGetValue(lockerId, out var subscriptionItem))
            {
                subscriptionItem = new HashSet<string>();
                _subscriptions.TryAdd(lockerId, subscriptionItem);
            }

            using (await _broadcastSemaphore.LockAsync())
            {
                // Adding a path that is already present does nothing, so subscribing twice and
                // then unsubscribing once removes the path.
                subscriptionItem.Add(relativePath);
            }
        }

        /// <summary>
        /// Stop watching a path in a Locker index.
        /// </summary>
        /// <param name="lockerId">Id of the Locker index to stop watching.</param>
        /// <param name="relativePath">Path to be unsubscribed from.</param>
        public async Task Unsubscribe(Guid lockerId, string relativePath)
        {
            if (!_subscriptions.TryGetValue(lockerId, out var subscriptionItem))
            {
                return;
            }

            using (await _broadcastSemaphore.LockAsync())
            {
                // The per-Locker entry stays in the dictionary even when its set becomes empty, so
                // later broadcasts just loop over nothing.
                subscriptionItem.Remove(relativePath);
            }
        }

        /// <summary>
        /// Broadcast file changes to the Tray.
        /// </summary>
        /// <param name="lockerId">The Locker for which the index content files changed.</param>
        /// <param name="fileIndexChanges">The changes of the contents.</param>
        /// <param name="totalLockerSize">The total size of the Locker.</param>
        public async Task HandleFilesChange(Guid lockerId, FileIndexChanges fileIndexChanges, long totalLockerSize)
        {
            if (!_subscriptions.TryGetValue(lockerId, out var subscriptionItem))
            {
                return;
            }

            using (await _broadcastSemaphore.LockAsync())
            {
                // Broadcasts are awaited one after another while the lock is held, so a slow IPC
                // call delays every other broadcast, subscribe and unsubscribe.
                foreach (string subscribedPath in subscriptionItem)
                {
                    await _pathEventBroadcaster.BroadcastFilesChanges(lockerId, subscribedPath, fileIndexChanges, totalLockerSize);
                }
            }
        }

        /// <summary>
        /// Broadcast directory changes to the Tray.
        /// </summary>
        /// <param name="lockerId">The Locker id whose children to reset.</param>
        /// <param name="indexFiles">The file index content to reset to.</param>
        /// <param name="totalLockerSize">The total size of the Locker.</param>
        public async Task HandleLockerContentsReset(Guid lockerId, IndexFile[] indexFiles, long totalLockerSize)
        {
            if (!_subscriptions.TryGetValue(lockerId, out var subscriptionItem))
            {
                return;
            }

            using (await _broadcastSemaphore.LockAsync())
            {
                foreach (string subscribedPath in subscriptionItem)
                {
                    await _pathEventBroadcaster.BroadcastPathContentsReset(lockerId, subscribedPath, indexFiles, totalLockerSize);
                }
            }
        }

        public async Task HandleFileStatusChange(Guid lockerId, FileStatusChange[] changes)
        {
            if (!_subscriptions.TryGetValue(lockerId, out var subscriptionItem))
            {
                return;
            }
            using (await _broadcastSemaphore.LockAsync())
            {
                foreach (string subscribedPath in subscriptionItem)
                {
                    await _pathEventBroadcaster.BroadcastFileStatusChange(lockerId, subscribedPath, changes);
                }
            }
        }
    }
}
