/*
 * Turns single file system notifications into batched updates for the locker index. Each public
 * method wraps its path, or its old and new paths, in a FileSystemEventItem tagged with the event
 * kind and hands it to a BatchAggregator built with a 250 ms delay. The aggregator reports back
 * through AggregatorCallbacks with either one item or an array. Both routes end in
 * ProcessFileSystemChanges, which sorts the items by kind into an AggregatedFileChanges and awaits
 * the locker index manager. Each public method returns the Task from ProcessItem.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Aggregation;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Abstract;
using EvriLix.FileIndex.Abstract.Internal;

namespace EvriLix.FileIndex.Internal.Data
{
    internal class FileSystemEventAggregator : IFileSystemEventAggregator
    {
        /// <summary>
        /// One tag per public method; the tag alone decides which AggregatedFileChanges array an
        /// event lands in.
        /// </summary>
        private enum FileSystemEventItemType
        {
            Created,
            Changed,
            Renamed,
            Moved,
            Deleted
        }

        /// <summary>
        /// NewPath is set only for Renamed and Moved items and stays null for the other kinds.
        /// </summary>
        private struct FileSystemEventItem
        {
            public FileSystemEventItemType Type { get; set; }
            public string ItemPath { get; set; }
            public string NewPath { get; set; }
        }

        /// <summary>
        /// Delay handed to the BatchAggregator constructor.
        /// </summary>
        private static readonly TimeSpan BATCH_UPDATE_DELAY_MS = TimeSpan.FromMilliseconds(250);

        private readonly ILockerIndexManager _lockerIndexManager;
        private readonly BatchAggregator<FileSystemEventItem> _batchAggregator;

        public FileSystemEventAggregator(ILockerIndexManager lockerIndexManager)
        {
            _lockerIndexManager = lockerIndexManager;
            // AggregatorCallbacks holds a reference back to this instance, so the aggregator's
            // callbacks reach ProcessFileSystemChanges on it.
            _batchAggregator = new BatchAggregator<FileSystemEventItem>(new AggregatorCallbacks(this), BATCH_UPDATE_DELAY_MS);
        }
        
        public Task ItemCreated(string path)
        {
            var item = new FileSystemEventItem {Type = FileSystemEventItemType.Created, ItemPath = path};
            return _batchAggregator.ProcessItem(item);
        }

        public Task ItemChanged(string path)
        {
            var item = new FileSystemEventItem {Type = FileSystemEventItemType.Changed, ItemPath = path};
            return _batchAggregator.ProcessItem(item);
        }
        
        public Task ItemDeleted(string oldPath)
        {
            var item = new FileSystemEventItem {Type = FileSystemEventItemType.Deleted, ItemPath = oldPath};
            return _batchAggregator.ProcessItem(item);
        }

        public Task ItemRenamed(string oldPath, string newPath)
        {
            var item = new FileSystemEventItem {Type = FileSystemEventItemType.Renamed, ItemPath = oldPath, NewPath = newPath};
            return _batchAggregator.ProcessItem(item);
        }

        /// <summary>
        /// Same shape as ItemRenamed; only the tag differs, which sends moves to the Moved array
        /// instead of Renamed.
        /// </summary>
        public Task ItemMoved(string oldPath, string newPath)
        {
            var item = new FileSystemEventItem {Type = FileSystemEventItemType.Moved, ItemPath = oldPath, NewPath = newPath};
            return _batchAggregator.ProcessItem(item);
        }

        public void Dispose()
        {
            _batchAggregator?.Dispose();
        }

        private async Task ProcessFileSystemChanges(FileSystemEventItem[] items)
        {
            // Groups the batch by kind, and GroupBy keeps each item's original order within its
            // group; for example [Created a, Changed a, Created b] becomes Created → [a, b] and
            // Changed → [a], so the order between different kinds is not passed on.
            var itemsDictionary = items
                .GroupBy(i => i.Type)
                .ToDictionary(g => g.Key, g => g.ToArray());

            // Any kind missing from the batch gets an empty array rather than null, because both
            // extract helpers fall back to Array.Empty.
            var aggregatedChanges = new AggregatedFileChanges
            {
                Added = ExtractFileChanges(itemsDictionary, FileSystemEventItemType.Created),
                Changed = ExtractFileChanges(itemsDictionary, FileSystemEventItemType.Changed),
                Deleted = ExtractFileChanges(itemsDictionary, FileSystemEventItemType.Deleted),
                Moved = ExtractPathChanges(itemsDictionary, FileSystemEventItemType.Moved),
                Renamed = ExtractPathChanges(itemsDictionary, FileSystemEventItemType.Renamed)
            };

            await _lockerIndexManager.ProcessFileSystemChanges(aggregatedChanges);
        }

        /// <summary>
        /// Returns the ItemPath of every item of the requested kind, in the order the grouped array
        /// holds them.
        /// </summary>
        private static string[] ExtractFileChanges(
            in System.Collections.Generic.Dictionary<FileSystemEventItemType, FileSystemEventItem[]> groupedDictionary,
            FileSystemEventItemType type)
        {
            if (!groupedDictionary.TryGetValue(type, out var itemsList))
            {
                return Array.Empty<string>();
            }

            return itemsList.SelectToArray(i => i.ItemPath);
        }

        /// <summary>
        /// Like ExtractFileChanges, but pairs each ItemPath with its NewPath as a From/To
        /// FilePathChanges.
        /// </summary>
        private static FilePathChanges[] ExtractPathChanges(
            in System.Collections.Generic.Dictionary<FileSystemEventItemType, FileSystemEventItem[]> groupedDictionary,
            FileSystemEventItemType type)
        {
            if (!groupedDictionary.TryGetValue(type, out var itemsList))
            {
                return Array.Empty<FilePathChanges>();
            }

            return itemsList.SelectToArray(i => new FilePathChanges
            {
                From = i.ItemPath,
                To = i.NewPath
            });
        }

        private sealed class AggregatorCallbacks : IBatchAggregatorCallback<FileSystemEventItem>
        {
            private readonly FileSystemEventAggregator _parent;

            public AggregatorCallbacks(FileSystemEventAggregator parent)
            {
                _parent = parent;
            }

            public Task SingleItemCallback(FileSystemEventItem item)
            {
                // A lone event is wrapped in a one-element array so it goes through the same
                // grouping as a batch.
                return _parent.ProcessFileSystemChanges(new[] {item});
            }

            public Task ItemBatchCallback(FileSystemEventItem[] items)
            {
                return _parent.ProcessFileSystemChanges(items);
            }
        }
    }
}
