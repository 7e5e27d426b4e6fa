/*
 * Keeps one live, observable contents collection for each locker and relative path. Each
 * collection is fed by a gRPC path subscription and by change, reset and status notifications that
 * arrive tagged with a locker and a path. ObserveLockerPath subscribes under a service-wide
 * semaphore, registers the subscription in a dictionary keyed by locker and path, and then loads
 * the initial listing. The Process methods find the subscription by that key and apply their
 * updates under the collection's own lock. Disposing a collection calls back into the service,
 * which drops the registration, untracks the collection from the files index and, if no other
 * subscription holds the key, unsubscribes in the background.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Exception;
using EvriLix.Core.Extensions;
using EvriLix.Core.FilesIndex;
using EvriLix.Core.Functional;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Data;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.LockerContents.Abstract;
using EvriLix.Services.LockerContents.Factory;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.LockerContents
{
    /// <summary>
    /// Service provides unique observable contents collection for each path and locker.
    /// The object creation is controlled by <see cref="LockerContentsService.ObserveLockerPath"/> method.
    /// </summary>
    [AppScope(Scope.OneInstanceForApp, true, AppUsing.MainApp)]
    public partial class LockerContentsService :
        ILockerContentsService,
        IHandle<FireRenameAfterRefreshMessage>
    {
        private readonly ILockerContentsGrpcService _lockerContentsGrpcService;
        private readonly IFileExplorerItemFactory _fileExplorerItemFactory;
        private readonly ITrashBinItemFactory _trashBinItemFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly ITaskManager _taskManager;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// Every collection registered in TrySubscribe is tracked here with its mount path, and
        /// untracked again in ReleaseCollection.
        /// </summary>
        private readonly Index.FilesIndex _filesIndex;

        /// <summary>
        /// Maps the key from GetCollectionKey (locker plus relative path) to the live subscription;
        /// at most one subscription is held per key. The default comparer is ordinal, so keys
        /// differing only in case are distinct.
        /// </summary>
        private readonly ConcurrentDictionary<string, LockerContentsSubscription> _contentSubscriptions
            = new ConcurrentDictionary<string, LockerContentsSubscription>();

        /// <summary>
        /// Serialises the gRPC subscribe call and the dictionary registration in TrySubscribe, so
        /// two concurrent subscriptions cannot interleave between those steps.
        /// </summary>
        private readonly SemaphoreSlim _subscriptionsSemaphore = new SemaphoreSlim(1, 1);

        public LockerContentsService(
            ILockerContentsGrpcService lockerContentsGrpcService,
            IFileExplorerItemFactory fileExplorerItemFactory,
            ITrashBinItemFactory trashBinItemFactory,
            IEventAggregator eventAggregator,
            ITaskManager taskManager,
            IMelranexLogger logger,
            Index.FilesIndex filesIndex)
        {
            _lockerContentsGrpcService = lockerContentsGrpcService;
            _fileExplorerItemFactory = fileExplorerItemFactory;
            _trashBinItemFactory = trashBinItemFactory;
            _eventAggregator = eventAggregator;
            _taskManager = taskManager;
            _logger = logger;
            _filesIndex = filesIndex;
        }

        /// <summary>
        /// Returns the collection of a new subscription, which stays live until the caller disposes
        /// it. Every exception is turned into a failed Result with the same retrieval error, so
        /// callers never see a throw.
        /// </summary>
        public async Task<Result<LockerContentsCollection>> ObserveLockerPath(
            Guid lockerId,
            string mountPath,
            string relativePath)
        {
            _logger.Debug($"Observing `{relativePath}` of locker `{lockerId}`", MelranexLoggerScope.Locker);

            try
            {
                var subscription = await TrySubscribe(lockerId, mountPath, relativePath);
                return Result.Ok(subscription.Collection);
            }
            catch (LockerCoreException)
            {
                // No logging here: TrySubscribe has already logged the gRPC error before throwing
                // this exception type.
                return Result.Fail<LockerContentsCollection>(Errors.LockerContentsRetrievalError);
            }
            catch (Exception exception)
            {
                _logger.Error(
                    "Error has occurred during retrieval of locker's contents.",
                    exception,
                    MelranexLoggerScope.Locker);

                return Result.Fail<LockerContentsCollection>(Errors.LockerContentsRetrievalError);
            }
        }

        /// <summary>
        /// Runs a one-off filtered query. The returned collection is never registered, so later
        /// change notifications do not reach it.
        /// </summary>
        public async Task<Result<LockerContentsCollection>> SearchLockerPath(Guid lockerId, string mountPath, string filter)
        {
            _logger.Debug($"Searching for `{filter}` in locker `{lockerId}`", MelranexLoggerScope.Locker);

            try
            {
                var items = await TrySearch(lockerId, mountPath, filter);
                return Result.Ok(items);
            }
            catch (LockerCoreException)
            {
                return Result.Fail<LockerContentsCollection>(Errors.LockerContentsRetrievalError);
            }
            catch (Exception exception)
            {
                _logger.Error(
                    "Error has occurred during retrieval of locker's contents.",
                    exception,
                    MelranexLoggerScope.Locker);

                return Result.Fail<LockerContentsCollection>(Errors.LockerContentsRetrievalError);
            }
        }

        public async Task<Result<FileExplorerItem>> GetExplorerItemByPath(Guid lockerId, string mountPath, string relativePath)
        {
            try
            {
                var item = await TryGetExplorerItem(lockerId, mountPath, relativePath);
                // A successful call that finds no item still becomes a failed Result, but nothing
                // is logged, unlike the exception paths.
                return item != null ? Result.Ok(item) : Result.Fail<FileExplorerItem>(string.Empty);
            }
            catch (LockerCoreException)
            {
                return Result.Fail<FileExplorerItem>(Errors.LockerContentsRetrievalError);
            }
            catch (Exception exception)
            {
                _logger.Error(
                    "Error has occurred during finding of file by path.",
                    exception,
                    MelranexLoggerScope.Locker);

                return Result.Fail<FileExplorerItem>(Errors.LockerContentsRetrievalError);
            }
        }

        /// <summary>
        /// Notifications for a locker and path with no registered subscription are dropped
        /// silently. The key must match the one built in TrySubscribe exactly, including case.
        /// </summary>
        public async Task ProcessContentChanges(Guid lockerId, string path, FileIndexChanges changedFiles)
        {
            if (!TryGetActiveCollectionForRelativePath(lockerId, path, out var activeSubscription))
            {
                return;
            }

            await activeSubscription.ProcessContentChanges(changedFiles);

            // Check for folder creation event
            if (changedFiles.AddedFiles.Length == 1
                && !changedFiles.RemovedFiles.Any()
                && changedFiles.AddedFiles.First().ItemType == IndexItemType.Folder)
            {
                // Fires only when a change holds exactly one added item, no removals and that item
                // is a folder. For example, one added folder plus one removed file does not
                // publish the message. The message carries the folder's name with its extension.
                await _eventAggregator.PublishOnUIThreadAsync(new FolderCreatedMessage(changedFiles.AddedFiles.First().NameWithExtension));
            }

            // Runs after the subscription has applied the changes, so the check sees the updated
            // collection.
            CheckForFileConflicts(activeSubscription.Collection);
        }

        /// <summary>
        /// Replaces the whole listing of the registered collection. The conflict check runs next,
        /// and the reset message goes out on the UI thread only after both have finished.
        /// </summary>
        public async Task ProcessContentReset(Guid lockerId, string path, IndexFile[] files)
        {
            if (!TryGetActiveCollectionForRelativePath(lockerId, path, out var activeSubscription))
            {
                return;
            }

            await activeSubscription.ProcessContentReset(files);

            CheckForFileConflicts(activeSubscription.Collection);

            await _eventAggregator.PublishOnUIThreadAsync(new LockerContentsReset
            {
                Contents = files,
            });
        }

        /// <summary>
        /// Status changes update existing items in place instead of adding or removing them; see
        /// ProcessFileStatusUpdate on the subscription.
        /// </summary>
        public async Task ProcessFileStatusUpdate(Guid lockerId, string path, FileStatusChange[] changes)
        {
            if (!TryGetActiveCollectionForRelativePath(lockerId, path, out var activeSubscription))
            {
                return;
            }

            await activeSubscription.ProcessFileStatusUpdate(changes);

            CheckForFileConflicts(activeSubscription.Collection);
        }

        /// <summary>
        /// Builds the subscription, subscribes over gRPC, registers it and tracks it, all while
        /// holding the semaphore; it then fills the collection outside the lock. If the gRPC call
        /// fails, the subscription is never registered and the caller gets a LockerCoreException.
        /// </summary>
        private async Task<LockerContentsSubscription> TrySubscribe(Guid lockerId, string mountPath, string relativePath)
        {
            LockerContentsSubscription subscription;
            Result<IndexFile[]> contents;

            using (await _subscriptionsSemaphore.LockAsync())
            {
                // When lockerId.IsEmpty() holds, items are built by the trash-bin factory;
                // otherwise the file-explorer factory builds them.
                subscription = lockerId.IsEmpty()
                    ? new LockerContentsSubscription(_trashBinItemFactory.CreateItem, ReleaseCollection, lockerId, mountPath, relativePath)
                    : new LockerContentsSubscription(_fileExplorerItemFactory.CreateItem, ReleaseCollection, lockerId, mountPath, relativePath);

                // The gRPC response returns the path's current contents together with the
                // subscription, and those contents become the collection's initial listing.
                contents = await _lockerContentsGrpcService.SubscribeToPathUpdates(lockerId, relativePath, RecursionDepth.None, string.Empty);

                if (!contents.Success)
                {
                    _logger.Error(
                        "IPC call for locker's contents subscription failed with an error: `" + contents.Error + "`",
                        null,
                        MelranexLoggerScope.Locker);

                    throw new LockerCoreException(contents.Error);
                }

                var key = GetCollectionKey(subscription);
                // A second subscription for the same locker and path replaces the first, so the
                // collection just returned is the one that receives live changes.
                _contentSubscriptions[key] = subscription;
                // Tracking is tied to the same collection object that is untracked when it is
                // released.
                _filesIndex.Track(lockerId, mountPath, subscription.Collection);
            }

            // Filled after the semaphore is released, so a slow reset does not block other
            // subscriptions. The reset takes the collection's own lock instead.
            await subscription.ProcessContentReset(contents.Value);

            CheckForFileConflicts(subscription.Collection);

            return subscription;
        }

        /// <summary>
        /// Not registered or tracked, so search results are a snapshot. It queries with unlimited
        /// recursion and the given filter, then turns every result into an explorer item under the
        /// mount path.
        /// </summary>
        private async Task<LockerContentsCollection> TrySearch(Guid lockerId, string mountPath, string filter)
        {
            var collection = new FilteredContentsCollection();

            var contents = await _lockerContentsGrpcService.GetLockerContents(lockerId, string.Empty, RecursionDepth.Infinite, filter);

            if (!contents.Success)
            {
                _logger.Error(
                    "IPC call for search in locker failed with an error: `" + contents.Error + "`",
                    null,
                    MelranexLoggerScope.Locker);

                throw new LockerCoreException(contents.Error);
            }

            var items = contents.Value.SelectToArray(fi => _fileExplorerItemFactory.CreateItem(fi, mountPath));
            collection.AddRange(items);

            return collection;
        }

        /// <summary>
        /// Throws LockerCoreException when the gRPC call fails. It returns null, not an item, when
        /// the call succeeds without a value.
        /// </summary>
        private async Task<FileExplorerItem> TryGetExplorerItem(Guid lockerId, string mountPath, string relativePath)
        {
            var item = await _lockerContentsGrpcService.FindItemByPath(lockerId, relativePath);

            if (!item.Success)
            {
                _logger.Error(
                    "IPC call for finding file by path failed with an error: `" + item.Error + "`",
                    null,
                    MelranexLoggerScope.Locker);

                throw new LockerCoreException(item.Error);
            }

            return item.Value == null
                ? null
                : _fileExplorerItemFactory.CreateItem(item.Value, mountPath);
        }

        /// <summary>
        /// An exact, case-sensitive lookup by locker and relative path. It is used by the Process
        /// methods and by ReleaseCollection.
        /// </summary>
        private bool TryGetActiveCollectionForRelativePath(
            Guid lockerId,
            string relativePath,
            out LockerContentsSubscription subscription)
        {
            var key = GetCollectionKey(lockerId, relativePath);

            return _contentSubscriptions.TryGetValue(key, out subscription);
        }

        /// <summary>
        /// A linear scan that compares the mount path combined with the subscribed path against
        /// absolutePath, ignoring case, and returns the first match for the locker. Enumerating a
        /// ConcurrentDictionary does not throw if entries change during the scan.
        /// </summary>
        private bool TryGetActiveCollectionForFullPath(
            Guid lockerId,
            string absolutePath,
            out LockerContentsSubscription subscription)
        {
            foreach (var pair in _contentSubscriptions)
            {
                var value = pair.Value;

                if (value.LockerId != lockerId)
                    continue;

                var fullPath = IO.PathCombine(value.MountedPath, value.SubscribedPath);

                if (fullPath.EqualsIgnoringCaseInvariantCulture(absolutePath))
                {
                    subscription = value;
                    return true;
                }
            }

            subscription = null;
            return false;
        }

        private void RemoveCollection(LockerContentsSubscription subscription)
        {
            // The key-and-value overload of Remove deletes the entry only if it still maps to this
            // exact subscription instance. A newer subscription that replaced it under the same
            // key is therefore left in place.
            var key = GetCollectionKey(subscription);

            ((ICollection<KeyValuePair<string, LockerContentsSubscription>>)_contentSubscriptions)
                .Remove(new KeyValuePair<string, LockerContentsSubscription>(key, subscription));
        }

        private static string GetCollectionKey(LockerContentsSubscription subscription)
        {
            return GetCollectionKey(subscription.LockerId, subscription.SubscribedPath);
        }

        private static string GetCollectionKey(Guid lockerId, string relativePath)
        {
            // The "B" format writes the Guid in braces, followed by a backslash and the relative
            // path as given. For example, a locker id with relative path "Docs" gives "{…}\Docs".
            // No path normalisation happens, so "Docs" and "Docs\" are different keys.
            return $"{lockerId:B}\\{relativePath}";
        }

        /// <summary>
        /// Runs when the collection is disposed: the key is removed at once so no further changes
        /// are applied, and the service unsubscribe runs in the background so disposal does not
        /// wait on the call. A newer subscription for the same path keeps the key and the service
        /// subscription.
        /// </summary>
        private void ReleaseCollection(LockerContentsSubscription subscription)
        {
            _logger.Debug($"Unsubscribing from path `{subscription.SubscribedPath}` of locker `{subscription.LockerId}`", MelranexLoggerScope.Locker);

            RemoveCollection(subscription);
            _filesIndex.Untrack(subscription.Collection);
            // This check follows RemoveCollection. The key can be present here only because
            // another subscription was registered under it in the meantime.
            if (!TryGetActiveCollectionForRelativePath(subscription.LockerId, subscription.SubscribedPath, out _))
                _taskManager.RunInBackground(UnsubscribeFromPathUpdates, subscription.LockerId, subscription.SubscribedPath);
        }

        /// <summary>
        /// Every failure, whether an unsuccessful result or an exception, is logged and swallowed,
        /// because this runs in the background with no caller to report to.
        /// </summary>
        private async Task UnsubscribeFromPathUpdates(Guid lockerId, string relativePath)
        {
            try
            {
                var result = await _lockerContentsGrpcService.UnsubscribeFromPathUpdates(lockerId, relativePath);

                if (!result.Success)
                {
                    _logger.Error(
                        "IPC call for subscribing to locker's changes failed with an error: `" + result.Error + "`",
                        null,
                        MelranexLoggerScope.Locker);

                    return;
                }
            }
            catch (Exception exception)
            {
                _logger.Error(
                    "Error has occurred during unsubscribing from locker's contents updates.",
                    exception,
                    MelranexLoggerScope.Locker);
            }
        }

        /// <summary>
        /// Marks search results; it has no release callback, so disposing it does not touch the
        /// subscriptions dictionary.
        /// </summary>
        private class FilteredContentsCollection : LockerContentsCollection
        {
        }

        /// <summary>
        /// Pairs one collection with its locker, mount path and subscribed path. It applies
        /// incoming changes, and its collection calls back into the service when it is disposed.
        /// </summary>
        private class LockerContentsSubscription
        {
            private readonly Func<IndexFile, string, FileExplorerItem> _fileExplorerItemFactory;
            private readonly Action<LockerContentsSubscription> _releaseAction;
            private readonly SubscriptionContentsCollection _collection;
            private string _triggerRenameOnRefreshPath;

            public Guid LockerId { get; }

            public string MountedPath { get; }

            public string SubscribedPath { get; }

            public LockerContentsCollection Collection => _collection;

            public LockerContentsSubscription(
                Func<IndexFile, string, FileExplorerItem> fileExplorerItemFactory,
                Action<LockerContentsSubscription> releaseAction,
                Guid lockerId,
                string mountedPath,
                string subscribedPath)
            {
                Guard.NotNull(fileExplorerItemFactory, nameof(fileExplorerItemFactory));

                _fileExplorerItemFactory = fileExplorerItemFactory;
                _releaseAction = releaseAction;

                LockerId = lockerId;
                MountedPath = mountedPath;
                SubscribedPath = subscribedPath;
                // The collection receives this subscription's ReleaseCollection, which in turn
                // passes this instance to the service's release action. That chain lets disposing
                // the collection reach the right dictionary entry.
                _collection = new SubscriptionContentsCollection(ReleaseCollection);
            }

            /// <summary>
            /// Applies removals, then updates, then additions, all under one hold of the collection
            /// lock, so readers holding the same lock never see a partly applied batch. Each step
            /// is skipped when its array is empty.
            /// </summary>
            public async Task ProcessContentChanges(FileIndexChanges changedFiles)
            {
                using (await _collection.LockAsync())
                {
                    if (changedFiles.RemovedFiles.Length != 0)
                    {
                        var itemsToRemove = GetItemsToRemove(changedFiles.RemovedFiles);
                        _collection.RemoveRange(itemsToRemove);
                    }

                    if (changedFiles.UpdatedFiles.Length != 0)
                    {
                        // A fresh explorer item is built for every updated file, and UpdateRange
                        // receives all of them.
                        UpdateExistingItems(changedFiles.UpdatedFiles, out var itemsNotUpdated);
                        _collection.UpdateRange(itemsNotUpdated);
                    }

                    if (changedFiles.AddedFiles.Length != 0)
                    {
                        // Added items are built with the subscription's factory and mount path,
                        // the same way as in a reset.
                        var itemsToAdd = changedFiles.AddedFiles.SelectToArray(fi => _fileExplorerItemFactory(fi, MountedPath));
                        _collection.AddRange(itemsToAdd);
                    }
                }
            }

            /// <summary>
            /// Looks items up by the key that IndexFile.GetDictionaryKey builds from the mount
            /// path. Misses fall back to TryFindItem. A file found by neither lookup is skipped, so
            /// the result can be shorter than removedFiles.
            /// </summary>
            private FileExplorerItem[] GetItemsToRemove(IndexFile[] removedFiles)
            {
                var dictionary = _collection.ToDictionary();

                var itemsToRemove = new List<FileExplorerItem>(removedFiles.Length);

                foreach (var fileToRemove in removedFiles)
                {
                    var key = fileToRemove.GetDictionaryKey(MountedPath);

                    if (dictionary.TryGetValue(key, out var item))
                    {
                        itemsToRemove.Add(item);
                    }
                    else
                    {
                        // Try finding by cloud id or full path
                        var fullPath = IO.PathCombine(MountedPath, fileToRemove.RelativePath);

                        // The fallback matches by cloud id or by the mount path combined with the
                        // relative path. The fourth out value is not needed here.
                        if (_collection.TryFindItem(fileToRemove.CloudId, fullPath, out item, out _))
                        {
                            itemsToRemove.Add(item);
                        }
                    }
                }

                return itemsToRemove.ToArray();
            }

            private void UpdateExistingItems(IndexFile[] updatedFiles, out FileExplorerItem[] itemsNotUpdated)
            {
                var notUpdated = new List<FileExplorerItem>(updatedFiles.Length);

                foreach (var indexFile in updatedFiles)
                {
                    notUpdated.Add(_fileExplorerItemFactory(indexFile, MountedPath));
                }

                itemsNotUpdated = notUpdated.ToArray();
            }

            /// <summary>
            /// Items are built before the lock is taken, so the factory calls do not hold up other
            /// writers; only the swap happens under the lock.
            /// </summary>
            public async Task ProcessContentReset(IndexFile[] files)
            {
                var items = files.SelectToArray(fi => _fileExplorerItemFactory(fi, MountedPath));

                using (await _collection.LockAsync())
                {
                    _collection.ReplaceCollection(items);
                }
            }

            public async Task ProcessFileStatusUpdate(FileStatusChange[] changes)
            {
                // Relative paths are turned into full paths under the mount path, so the
                // collection can match items by path as well as by cloud id.
                var collectionChanges = changes.SelectToArray(c => new ExplorerItemSyncStatusChange
                {
                    Path = IO.PathCombine(MountedPath, c.RelativePath),
                    CloudId = c.CloudId,
                    Status = c.Status,
                });

                using (await _collection.LockAsync())
                {
                    _collection.ApplyItemStatusChanges(collectionChanges);
                }
            }

            /// <summary>
            /// Records the full path passed in by HandleAsync on this subscription. It is only
            /// stored here.
            /// </summary>
            public void SetTriggerRenameOnRefresh(string absolutePath)
            {
                _triggerRenameOnRefreshPath = absolutePath;
            }

            /// <summary>
            /// The null-conditional call makes a subscription built without a release action safe
            /// to dispose.
            /// </summary>
            private void ReleaseCollection()
            {
                _releaseAction?.Invoke(this);
            }
        }

        /// <summary>
        /// The collection type handed out by ObserveLockerPath. It adds a lock that serialises
        /// change application and a disposal hook that unregisters its subscription.
        /// </summary>
        private class SubscriptionContentsCollection : LockerContentsCollection
        {
            private readonly Action _releaseAction;

            /// <summary>
            /// One lock per collection, taken by every ProcessContent and status method of the
            /// owning subscription.
            /// </summary>
            private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

            public SubscriptionContentsCollection(Action releaseAction)
            {
                _releaseAction = releaseAction;
            }

            /// <summary>
            /// Returns a disposable lock; callers hold it inside a using block so it is released
            /// even if applying changes throws.
            /// </summary>
            public Task<AsyncLock> LockAsync()
            {
                return _semaphore.LockAsync();
            }

            protected override void Dispose(bool disposing)
            {
                // The release callback runs before the semaphore is disposed and before base
                // disposal, so the service unregisters the subscription while the collection is
                // still intact.
                _releaseAction?.Invoke();
                _semaphore?.Dispose();

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The message path names an item; the subscription being watched is its parent folder. If
        /// no registered subscription's full path matches that folder, ignoring case, the message
        /// is ignored.
        /// </summary>
        public Task HandleAsync(FireRenameAfterRefreshMessage message, CancellationToken cancellationToken)
        {
            var directoryPath = IO.GetParentPath(message.Path);

            if (!TryGetActiveCollectionForFullPath(message.TargetLockerID, directoryPath, out var subscription))
            {
                return Task.CompletedTask;
            }

            // The full path of the item, not of the folder, is stored on the matched subscription.
            subscription.SetTriggerRenameOnRefresh(message.Path);

            return Task.CompletedTask;
        }
    }
}
