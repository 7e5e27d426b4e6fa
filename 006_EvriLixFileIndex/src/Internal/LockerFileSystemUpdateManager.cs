/*
 * Receives MediatR notifications for non-ignored file creations, changes, deletions, moves and
 * renames. Each one is forwarded, as a path relative to each locker root, to that root's event
 * aggregator. Subscribe stores an aggregator made by the factory for an index manager under its
 * root path, and Unsubscribe removes it. Each event has its long-path prefix removed and is then
 * matched against every subscribed root. All matching aggregators are started at once and awaited
 * together. For two-path events, the roots matching the source path get the rename or move, and
 * roots matching only the target get a created event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray.Events.Files;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Factories;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.SystemBase;

namespace EvriLix.FileIndex.Internal
{
    internal class LockerFileSystemUpdateManager : ILockerFileSystemUpdateManager,
        INotificationHandler<NonIgnoredFileCreated>,
        INotificationHandler<NonIgnoredFileChanged>,
        INotificationHandler<NonIgnoredFileDeleted>,
        INotificationHandler<NonIgnoredFileMoved>,
        INotificationHandler<NonIgnoredFileRenamed>
    {
        /// <summary>
        /// Keys are root paths exactly as passed to Subscribe. The dictionary's default comparer is
        /// ordinal and case-sensitive, so the same folder given with different casing is two
        /// entries. Matching in FindSubscribers ignores case.
        /// </summary>
        private readonly ConcurrentDictionary<string, IFileSystemEventAggregator> _subscribedPaths
            = new ConcurrentDictionary<string, IFileSystemEventAggregator>();

        private readonly IFileSystemEventAggregatorFactory _fileSystemEventAggregatorFactory;

        public LockerFileSystemUpdateManager(IFileSystemEventAggregatorFactory fileSystemEventAggregatorFactory)
        {
            _fileSystemEventAggregatorFactory = fileSystemEventAggregatorFactory;
        }

        public void Subscribe(ILockerIndexManager lockerIndexManager, string lockerRootPath)
        {
            // The factory creates an aggregator even when the root is already subscribed. TryAdd
            // then keeps the existing entry and drops the new aggregator.
            _ = _subscribedPaths.TryAdd(lockerRootPath,
                _fileSystemEventAggregatorFactory.CreateAggregator(lockerIndexManager));
        }

        public void Unsubscribe(string lockerRootPath)
        {
            // Removing a root that was never subscribed does nothing.
            _ = _subscribedPaths.TryRemove(lockerRootPath, out _);
        }

        public Task Handle(NonIgnoredFileCreated notification, CancellationToken cancellationToken)
        {
            return CallSubscriberEventForSinglePath(notification.FullPath,
                (aggregator, path) => aggregator.ItemCreated(path));
        }

        public Task Handle(NonIgnoredFileChanged notification, CancellationToken cancellationToken)
        {
            return CallSubscriberEventForSinglePath(notification.FullPath,
                (aggregator, path) => aggregator.ItemChanged(path));
        }

        public Task Handle(NonIgnoredFileDeleted notification, CancellationToken cancellationToken)
        {
            return CallSubscriberEventForSinglePath(notification.FullPath,
                (aggregator, path) => aggregator.ItemDeleted(path));
        }

        public Task Handle(NonIgnoredFileRenamed notification, CancellationToken cancellationToken)
        {
            // Renames and moves are routed by the source path. A move into a locker from
            // outside is reported to that locker as a created item, and a move out is reported
            // with a relative target path that leaves the root.
            return CallSubscriberEventForDualPath(notification.FromPath, notification.ToPath,
                (aggregator, oldPath, newPath) => aggregator.ItemRenamed(oldPath, newPath));
        }

        public Task Handle(NonIgnoredFileMoved notification, CancellationToken cancellationToken)
        {
            return CallSubscriberEventForDualPath(notification.FromPath, notification.ToPath,
                (aggregator, oldPath, newPath) => aggregator.ItemMoved(oldPath, newPath));
        }

        /// <summary>
        /// Returns each subscribed root that contains the path, paired with its aggregator. For
        /// example, roots C:\L and C:\L\Sub both match C:\L\Sub\a.txt.
        /// </summary>
        private FileAggregatorAndPath[] FindSubscribers(string path)
        {
            var subscribers = new List<FileAggregatorAndPath>();
            foreach (var subscriptionPath in _subscribedPaths.Keys)
            {
                // This is a case-insensitive prefix test that ends on a separator, so a root such
                // as C:\A does not match C:\AB\file. Nested roots both receive the event.
                if (path.StartsWith(subscriptionPath, StringComparison.OrdinalIgnoreCase)
                    && (path.Length == subscriptionPath.Length
                        || subscriptionPath.EndsWith("\\") || subscriptionPath.EndsWith("/")
                        || path[subscriptionPath.Length] == '\\' || path[subscriptionPath.Length] == '/'))
                {
                    subscribers.Add(new FileAggregatorAndPath
                    {
                        PathRoot = subscriptionPath,
                        Aggregator = _subscribedPaths[subscriptionPath]
                    });
                }
            }

            return subscribers.ToArray();
        }

        private async Task CallSubscriberEventForSinglePath(string path,
            Func<IFileSystemEventAggregator, string, Task> eventFunc)
        {
            var cleanPath = path.RemoveLongPathPrefix();
            var subscribers = FindSubscribers(cleanPath);
            // Every matching aggregator is started before any is awaited. WhenAll waits for all of
            // them and faults if any one fails.
            var tasks = new Task[subscribers.Length];
            for (int index = 0; index < subscribers.Length; index++)
            {
                var subscriber = subscribers[index];
                var relativePath = IO.GetRelativePath(subscriber.PathRoot, cleanPath);
                tasks[index] = eventFunc.Invoke(subscriber.Aggregator, relativePath);
            }

            await Task.WhenAll(tasks);
        }

        private async Task CallSubscriberEventForDualPath(string oldPath, string newPath,
            Func<IFileSystemEventAggregator, string, string, Task> eventFunc)
        {
            var oldCleanPath = oldPath.RemoveLongPathPrefix();
            var newCleanPath = newPath.RemoveLongPathPrefix();
            // Only roots containing the source path get the two-path event. Each of those gets
            // both paths relative to its own root.
            var subscribers = FindSubscribers(oldCleanPath);
            var tasks = new Task[subscribers.Length];
            for (int index = 0; index < subscribers.Length; index++)
            {
                var subscriber = subscribers[index];
                var oldRelativePath = IO.GetRelativePath(subscriber.PathRoot, oldCleanPath);
                var newRelativePath = IO.GetRelativePath(subscriber.PathRoot, newCleanPath);
                tasks[index] = eventFunc.Invoke(subscriber.Aggregator, oldRelativePath, newRelativePath);
            }

            var allTasks = new List<Task>(tasks);
            // Roots that contain the target but were not already notified through the source get a
            // created event. For example, a move from C:\L1\a.txt to C:\L2\a.txt with both folders
            // subscribed sends ItemMoved to C:\L1 and ItemCreated to C:\L2. A move within one root
            // produces only ItemMoved.
            foreach (var newSubscriber in FindSubscribers(newCleanPath))
            {
                if (Array.Exists(subscribers, s => s.PathRoot == newSubscriber.PathRoot))
                {
                    continue;
                }

                var createdRelativePath = IO.GetRelativePath(newSubscriber.PathRoot, newCleanPath);
                allTasks.Add(newSubscriber.Aggregator.ItemCreated(createdRelativePath));
            }

            await Task.WhenAll(allTasks);
        }

        /// <summary>
        /// Pairs a matched root with its aggregator, so each relative path is computed against the
        /// root that matched.
        /// </summary>
        private struct FileAggregatorAndPath
        {
            public string PathRoot { get; set; }
            public IFileSystemEventAggregator Aggregator { get; set; }
        }
    }
}
