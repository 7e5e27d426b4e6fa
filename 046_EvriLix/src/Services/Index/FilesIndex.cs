using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Lockers;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Services.LockerContents.Abstract;
using EvriLix.Services.LockerContents.Factory;
using EvriLix.SystemBase;

namespace EvriLix.Services.Index
{
    /// <summary>
    /// The open locker's items by full path: the items of every folder that the explorer observes
    /// (LockerContentsService hands each observed folder's collection in, and takes it back when
    /// the folder is released), kept as the collections change.
    /// </summary>
    public class FilesIndex : IFilesIndex
    {
        // Lazy: the open locker's container reaches the explorer, whose contents service takes this index.
        private readonly Lazy<ICurrentContainer> _currentContainer;
        private readonly IFileExplorerItemFactory _fileExplorerItemFactory;

        /// <summary>
        /// Each observed folder's collection, with its locker, mount path and the items it last held.
        /// </summary>
        private readonly Dictionary<LockerContentsCollection, (Guid LockerId, string MountPath, FileExplorerItem[] Items)> _folders =
            new Dictionary<LockerContentsCollection, (Guid, string, FileExplorerItem[])>();

        public FilesIndex(Lazy<ICurrentContainer> currentContainer, IFileExplorerItemFactory fileExplorerItemFactory)
        {
            _currentContainer = currentContainer;
            _fileExplorerItemFactory = fileExplorerItemFactory;
        }

        public event EventHandler CollectionChanged;

        public ConcurrentDictionary<string, FileExplorerItem> Files { get; set; } =
            new ConcurrentDictionary<string, FileExplorerItem>(StringComparer.OrdinalIgnoreCase);

        public BindableCollection<FileExplorerItem> FilteredFiles { get; set; } = new BindableCollection<FileExplorerItem>();

        public Locker Locker => _currentContainer.Value.HasValue ? _currentContainer.Value.GetLocker() : null;

        public string LockerPath => Locker?.Path;

        /// <summary>
        /// The open locker's mount path, where its observed folders lie; null while none is observed.
        /// </summary>
        public string RootPath
        {
            get
            {
                var lockerId = Locker?.LockerId;
                lock (_folders)
                {
                    return _folders.Values.Where(folder => folder.LockerId == lockerId).Select(folder => folder.MountPath).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Indexes an observed folder's items and follows its changes.
        /// </summary>
        public void Track(Guid lockerId, string mountPath, LockerContentsCollection collection)
        {
            lock (_folders)
            {
                _folders[collection] = (lockerId, mountPath, Array.Empty<FileExplorerItem>());
            }

            collection.CollectionChanged += OnFolderChanged;
            Refresh(collection);
        }

        /// <summary>
        /// Drops a released folder's items.
        /// </summary>
        public void Untrack(LockerContentsCollection collection)
        {
            collection.CollectionChanged -= OnFolderChanged;
            FileExplorerItem[] items;
            lock (_folders)
            {
                if (!_folders.Remove(collection, out var folder))
                {
                    return;
                }

                items = folder.Items;
            }

            RemoveItems(items);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnFolderChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh((LockerContentsCollection)sender);
        }

        private void Refresh(LockerContentsCollection collection)
        {
            var items = collection.ToArray();
            FileExplorerItem[] previous;
            lock (_folders)
            {
                if (!_folders.TryGetValue(collection, out var folder))
                {
                    return;
                }

                previous = folder.Items;
                _folders[collection] = (folder.LockerId, folder.MountPath, items);
            }

            RemoveItems(previous.Except(items));
            foreach (var item in items.Where(item => item.Item != null))
            {
                Files[item.Item.Path] = item;
            }

            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RemoveItems(IEnumerable<FileExplorerItem> items)
        {
            foreach (var item in items.Where(item => item.Item != null))
            {
                // Another folder's newer item under the same path stays.
                Files.TryRemove(new KeyValuePair<string, FileExplorerItem>(item.Item.Path, item));
            }
        }

        public bool GetItem(string path, out FileExplorerItem item)
        {
            item = null;
            return path != null && Files.TryGetValue(path, out item);
        }

        public bool GetItemById(Guid uuid, out FileExplorerItem item)
        {
            item = Files.Values.FirstOrDefault(file => file.CloudId == uuid);
            return item != null;
        }

        /// <summary>
        /// Removes the item and, for a folder, everything beneath it; an item being updated is
        /// replaced by its caller, so no change is announced for it.
        /// </summary>
        public void Delete(string path, bool isItemUpdated = false)
        {
            var beneath = path + System.IO.Path.DirectorySeparatorChar;
            foreach (var key in Files.Keys.Where(key => key.EqualsIgnoringCase(path) || key.StartsWith(beneath, StringComparison.OrdinalIgnoreCase)))
            {
                if (Files.TryRemove(key, out var item))
                {
                    TryRemoveFilteredFile(item);
                }
            }

            if (!isItemUpdated)
            {
                CollectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FileExplorerItem CreateOffloadedItem(string path, bool isFile, Guid cloudId, FileStatus defaultStatus = FileStatus.Offloaded)
        {
            var rootPath = RootPath;
            var indexFile = new IndexFile
            {
                CloudId = cloudId,
                ParentLockerId = Locker?.LockerId ?? Guid.Empty,
                RelativePath = rootPath != null && path.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase)
                    ? path.Substring(rootPath.Length).TrimStart(System.IO.Path.DirectorySeparatorChar)
                    : path,
                ItemType = isFile ? IndexItemType.File : IndexItemType.Folder,
                Status = defaultStatus,
            };

            var item = _fileExplorerItemFactory.CreateItem(indexFile, rootPath);
            Files[path] = item;
            CollectionChanged?.Invoke(this, EventArgs.Empty);
            return item;
        }

        /// <summary>
        /// Runs the update for each indexed path, off the caller's thread, then announces the change.
        /// </summary>
        public async Task PerformFilesUpdate(Action<string> filesUpdateAction)
        {
            var paths = Files.Keys.ToArray();
            await Task.Run(() =>
            {
                foreach (var path in paths)
                {
                    filesUpdateAction(path);
                }
            });

            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void TryRemoveFilteredFile(FileExplorerItem itemToRemove)
        {
            FilteredFiles.Remove(itemToRemove);
        }

        /// <summary>
        /// In search mode the items whose name holds the search text, else the items of the folder.
        /// </summary>
        public Task UpdateFilters(Filter filter)
        {
            filter ??= new Filter();
            var items = Files.Values.Where(item => item.Item != null && (filter.IsSearchMode
                ? item.Item.Name.IndexOf(filter.SearchCriteria ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0
                : (System.IO.Path.GetDirectoryName(item.Item.Path) ?? string.Empty).EqualsIgnoringCase(filter.FolderPath ?? string.Empty)));

            FilteredFiles.Clear();
            FilteredFiles.AddRange(items.ToArray());
            return Task.CompletedTask;
        }

        public void ClearIndex()
        {
            lock (_folders)
            {
                _folders.Clear();
            }

            Files.Clear();
            FilteredFiles.Clear();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearIndex(Locker locker)
        {
            LockerContentsCollection[] folders;
            lock (_folders)
            {
                folders = _folders.Where(folder => folder.Value.LockerId == locker?.LockerId).Select(folder => folder.Key).ToArray();
            }

            foreach (var folder in folders)
            {
                Untrack(folder);
            }
        }

        /// <summary>
        /// An item that is not in the index is shown plainly.
        /// </summary>
        public double GetItemOpacity(string path)
        {
            return GetItem(path, out var item) ? item.Opacity : 1;
        }
    }
}
