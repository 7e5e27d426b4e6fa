/*
 * Observable collection of explorer items for a locker view, built on Caliburn.Micro's
 * BindableCollection. Items are found by cloud id or by case-insensitive path: a non-empty id
 * match counts, and so does a path match on its own. UpdateItem and UpdateRange replace matching
 * entries in place and pass renaming state from the old entry to the new one. ReplaceCollection
 * swaps the whole contents with per-item notifications turned off, keeps entries that are being
 * renamed, and then raises a single Reset. Every notification goes through FireActionOnUIThread,
 * which moves it to the UI thread when the platform provider asks for that.
 */
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.FileExplorer.Extensions;
using EvriLix.FileExplorer.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvriLix.Services.LockerContents.Abstract
{
    public abstract class LockerContentsCollection : BindableCollection<FileExplorerItem>, IDisposable
    {
        /// <summary>
        /// WPF bindings watch the "Item[]" property name for indexer changes, so it is raised along
        /// with the collection events.
        /// </summary>
        private const string ITEMS_INDEX_FIELD = "Item[]";

        private bool _isDisposed;

        protected LockerContentsCollection()
        {
        }

        /// <summary>
        /// The finalizer only forwards to Dispose(false); the base Dispose(bool) does nothing, so
        /// any cleanup comes from overrides.
        /// </summary>
        ~LockerContentsCollection() => Dispose(false);

        public FileExplorerItem FindItem(FileExplorerItem explorerItem)
        {
            // An entry without an Item gives a null path, so only its cloud id can match.
            if (!TryFindItem(explorerItem.CloudId, explorerItem.Item?.Path, out var foundItem, out _))
            {
                return null;
            }

            return foundItem;
        }

        public FileExplorerItem FindItem(Guid cloudId)
        {
            if (!TryFindItemById(cloudId, out var foundItem, out _))
            {
                return null;
            }

            return foundItem;
        }

        public bool TryFindItem(Guid cloudId, string path, out FileExplorerItem foundItem, out int index)
        {
            // An empty id means only paths are searched. Otherwise the first entry that matches on
            // either id or path wins. Example: for entries [A(id1, "C:\x"), B(id2, "C:\y")], a
            // search with (id2, "C:\X") returns A at index 0, because A's path matches while
            // ignoring case.
            if (cloudId.IsEmpty())
            {
                return TryFindItemByPath(path, out foundItem, out index);
            }

            for (var i = 0; i < Count; i++)
            {
                if (DoesItemMatch(this[i], cloudId, path))
                {
                    foundItem = this[i];
                    index = i;
                    return true;
                }
            }

            foundItem = null;
            index = -1;
            return false;
        }

        public bool TryFindItemById(Guid cloudId, out FileExplorerItem foundItem, out int index)
        {
            foundItem = null;

            // An empty id never matches anything; the method returns false with index -1.
            if (cloudId.IsEmpty())
            {
                index = -1;
                return false;
            }

            for (var i = 0; i < Count; i++)
            {
                if (this[i].CloudId.Equals(cloudId))
                {
                    foundItem = this[i];
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        public bool TryFindItemByPath(string path, out FileExplorerItem foundItem, out int index)
        {
            foundItem = null;

            // A null or empty path never matches; the method returns false with index -1.
            if (string.IsNullOrEmpty(path))
            {
                index = -1;
                return false;
            }

            for (var i = 0; i < Count; i++)
            {
                if (DoesItemPathMatch(this[i], path))
                {
                    foundItem = this[i];
                    index = i;
                    return true;
                }
            }

            index = -1;
            return false;
        }

        private static bool AreItemsEqual(FileExplorerItem a, FileExplorerItem b) => DoesItemMatch(a, b.CloudId, b.Item?.Path);

        private static bool DoesItemMatch(FileExplorerItem a, Guid cloudId, string path) =>
            a.CloudId.IsNotEmpty() && cloudId.IsNotEmpty() && a.CloudId == cloudId || DoesItemPathMatch(a, path);

        /// <summary>
        /// An entry whose Item is null never matches by path.
        /// </summary>
        private static bool DoesItemPathMatch(FileExplorerItem a, string path) => a.Item is { } candidateItem && candidateItem.Path.EqualsIgnoringCaseInvariantCulture(path);

        public Dictionary<string, FileExplorerItem> ToDictionary()
        {
            var dictionary = new Dictionary<string, FileExplorerItem>(Count);
            for (var i = 0; i < Count; i++)
            {
                var currentItem = this[i];
                var key = currentItem.GetDictionaryKey();
                // TryAdd keeps the first entry for a key, so later entries with the same
                // GetDictionaryKey value are left out without an error.
                dictionary.TryAdd(key, currentItem);
            }

            return dictionary;
        }

        /// <summary>
        /// Only the first matching entry is replaced. If nothing matches, the incoming item is not
        /// added. The incoming item gets TransferRenamingStatus with the entry it replaces, before
        /// SetItem puts it in that slot.
        /// </summary>
        public void UpdateItem(FileExplorerItem explorerItem)
        {
            for (var i = 0; i < Count; i++)
            {
                var fileInCollection = this[i];
                if (AreItemsEqual(fileInCollection, explorerItem))
                {
                    explorerItem.TransferRenamingStatus(fileInCollection);
                    SetItem(i, explorerItem);

                    return;
                }
            }
        }

        public void UpdateRange(FileExplorerItem[] itemsToUpdate)
        {
            // An empty array does nothing, and a single item goes through UpdateItem.
            if (itemsToUpdate.Length < 1)
            {
                return;
            }

            if (itemsToUpdate.Length == 1)
            {
                UpdateItem(itemsToUpdate[0]);
                return;
            }

            // Walks the collection once and, for each entry, takes the first incoming item that
            // matches it. One incoming item can therefore replace several entries, and incoming
            // items with no match are not added.
            for (var i = 0; i < Count; i++)
            {
                var fileInCollection = this[i];
                var itemToUpdate = itemsToUpdate.FirstOrDefault(ei => AreItemsEqual(fileInCollection, ei));
                
                if (itemToUpdate is not null)
                {
                    itemToUpdate.TransferRenamingStatus(fileInCollection);
                    SetItem(i, itemToUpdate);
                }
            }
            
        }

        public void RemoveRange(FileExplorerItem[] itemsToRemove)
        {
            foreach (var item in itemsToRemove)
            {
                // Remove uses the collection's equality, not the id or path matching above, and
                // raises a notification for each item that is removed.
                Remove(item);
            }
        }

        public void ReplaceCollection(FileExplorerItem[] newFiles)
        {
            // Turning notifications off stops the clear and the adds from raising events one by
            // one. The finally block turns them back on even if an exception occurs, and then a
            // single Reset is raised.
            IsNotifying = false;
            try
            {
                // Entries being renamed are captured before the clear and added back after the new
                // items. Their incoming counterparts are dropped by FilterOutRenamingItems, so the
                // edit in progress stays in place.
                var renamingItems = this.Where(f => f.Renaming && !string.IsNullOrEmpty(f.Item?.Path)).ToArray();
                var filteredItems = FilterOutRenamingItems(newFiles);

                ClearItemsBase();
                AddRange(filteredItems);
                AddRange(renamingItems);
            }
            finally
            {
                IsNotifying = true;
            }

            NotifyOfCollectionReplaced();
        }

        private FileExplorerItem[] FilterOutRenamingItems(FileExplorerItem[] items)
        {
            // Must run before ClearItemsBase, because it searches the current contents: an
            // incoming item is dropped only when it matches an existing entry that is being
            // renamed.
            return items.Where(x => !TryFindItem(x.CloudId, x.Item.Path, out var foundItem, out _) || !foundItem.Renaming).ToArray();
        }

        public void ApplyItemStatusChanges(ExplorerItemSyncStatusChange[] changes)
        {
            foreach (var change in changes)
            {
                // Changes that match no entry are skipped. A matched entry has its SyncStatus
                // updated and a Replace event raised at its index.
                if (TryFindItem(change.CloudId, change.Path, out var candidate, out var i))
                {
                    candidate.SyncStatus = change.Status;
                    NotifyItemUpdated(candidate, i);
                }
            }
        }

        /// <summary>
        /// After a bulk change, bindings are told that Count, the indexer and the whole list have
        /// changed.
        /// </summary>
        protected void NotifyOfCollectionReplaced()
        {
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(ITEMS_INDEX_FIELD);
            OnCollectionChanged(NotifyCollectionChangedAction.Reset);
        }

        protected void NotifyItemUpdated(FileExplorerItem item, int index)
        {
            OnPropertyChanged(ITEMS_INDEX_FIELD);
            OnCollectionChanged(NotifyCollectionChangedAction.Replace, item, index);

        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action)
        {
            void invokeAction() => base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action));

            FireActionOnUIThread(invokeAction);
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, FileExplorerItem item, int index)
        {
            // The same item is passed as both the new and the old element, which reports an
            // in-place change at that index.
            void invokeAction() => base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, item, index));

            FireActionOnUIThread(invokeAction);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            void invokeAction() => base.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

            FireActionOnUIThread(invokeAction);
        }

        /// <summary>
        /// PropertyChangeNotificationsOnUIThread decides between dispatching through OnUIThread and
        /// invoking on the calling thread.
        /// </summary>
        private void FireActionOnUIThread(Action action)
        {
            if (PlatformProvider.Current.PropertyChangeNotificationsOnUIThread)
            {
                OnUIThread(action);
            }
            else
            {
                action.Invoke();
            }
        }


        protected virtual void Dispose(bool disposing) { }

        /// <summary>
        /// A second call throws ObjectDisposedException. The flag is set only after Dispose(true)
        /// returns, so if an override throws, the object is not marked as disposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(LockerContentsCollection));
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
    }
}
