using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Aggregation;
using EvriLix.Data.FileIndex;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileIndex.Abstract.Internal;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Abstract;

namespace EvriLix.FileIndex.Internal.FileSystem {
    /// <summary>
    ///     Service for retrieving file system thumbnails for a subscribed locker root path.
    /// </summary>
    internal class FileThumbnailRetrievalService: IFileThumbnailRetrievalService, IDisposable {
        /// <summary>
        ///     The minimum gap in time between retrieving file system icons for the files of a locker root path. (1000
        ///     ms)
        /// </summary>
        private static readonly TimeSpan ICON_UPDATE_INTERVAL = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The aggregator waits at least ICON_UPDATE_INTERVAL between callbacks and hands results
        /// on singly or in batches.
        /// </summary>
        private readonly BatchAggregatorCallback _batchAggregatorCallback;
        private readonly BatchAggregator<BatchAggregatorItem> _batchAggregator;

        private readonly ConcurrentQueue<ThumbnailQueueItem> _queue = new ConcurrentQueue<ThumbnailQueueItem>();
        private readonly IFileSystem _fileSystem;
        private readonly IThumbnailService _thumbnailService;
        private readonly IMelranexLogger _logger;

        private readonly object _lock = new object();
        private Task _queueTask;

        private volatile bool _disposing;
        /// <summary>
        /// Starts true, so queued items are processed without a Restart call.
        /// </summary>
        private volatile bool _processing = true;
        private IFileThumbnailRetrievalServiceCallback _changesCallback;

        public FileThumbnailRetrievalService(IFileSystem fileSystem, IThumbnailService thumbnailService, IMelranexLogger logger) {
            _fileSystem = fileSystem;
            _thumbnailService = thumbnailService;
            _logger = logger;
            _batchAggregatorCallback = new BatchAggregatorCallback(this);
            _batchAggregator = new BatchAggregator<BatchAggregatorItem>(_batchAggregatorCallback, ICON_UPDATE_INTERVAL);
        }

        /// <summary>
        ///     Registers a callback interface that will be used to handle individual updates to resolved icon bytes.
        /// </summary>
        /// <param name="callback">An instance of the <see cref="IFileThumbnailRetrievalServiceCallback" /> interface.</param>
        /// <exception cref="InvalidOperationException">Thrown if a callback was already registered.</exception>
        public void RegisterCallback(IFileThumbnailRetrievalServiceCallback callback) {
            // Only one callback may ever be set; there is no way to swap or remove it.
            if (_changesCallback != null) {
                throw new InvalidOperationException("Unable to register callback, as another is already registered.");
            }

            _changesCallback = callback;
        }

        /// <summary>
        /// Each file is queued with its locker id and cloud id so results can be grouped per
        /// locker.
        /// </summary>
        public void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, IndexFile[] files) {
            if (_disposing) {
                return;
            }

            foreach (var file in files) {
                var absolutePath = _fileSystem.PathCombineWithLongPath(lockerMountPath, file.RelativePath);
                var queueItem = new ThumbnailQueueItem(parentLockerId, absolutePath, file.RelativePath, file.CloudId);

                _queue.Enqueue(queueItem);
            }

            RunQueue();
        }

        public void RetrieveThumbnails(Guid parentLockerId, string lockerMountPath, RalveRiaFileInfo[] files) {
            if (_disposing) {
                return;
            }

            foreach (var file in files) {
                var absolutePath = _fileSystem.PathCombineWithLongPath(lockerMountPath, file.Path);
                var queueItem = new ThumbnailQueueItem(parentLockerId, absolutePath, file.Path, file.Id);

                _queue.Enqueue(queueItem);
            }
            
            RunQueue();
        }

        public void RetrieveThumbnail(Guid parentLockerId, string lockerMountPath, string relativeFilePath) {
            if (_disposing) {
                return;
            }

            var absolutePath = _fileSystem.PathCombineWithLongPath(lockerMountPath, relativeFilePath);
            // No cloud id is known for this call, so Guid.Empty is passed through to the callback.
            var queueItem = new ThumbnailQueueItem(parentLockerId, absolutePath, relativeFilePath, Guid.Empty);

            _queue.Enqueue(queueItem);
            
            RunQueue();
        }

        /// <summary>
        ///     Register task for processing the queue.
        /// </summary>
        private void RunQueue() {
            // skip if task already exists
            if (_queueTask != null) {
                // Unlocked fast path; the check is repeated inside the lock so at most one
                // processing task is started.
                return;
            }

            // lock while touching the queue task
            lock (_lock) {
                // skip once more if task was added after the last check
                if (_queueTask != null) {
                    return;
                }

                // use Task.Run to create the processing task
                _queueTask = Task.Run(ProcessQueue);
            }
        }

        /// <summary>
        ///     Clears the queue task value.
        /// </summary>
        private void StopQueue() {
            // skip if queue task is not found
            if (_queueTask == null) {
                return;
            }

            // lock while touching the queue task
            lock (_lock) {
                // set to null, to indicate the queue task is stopped
                _queueTask = null;
            }
        }

        /// <summary>
        /// Runs until the queue is empty, processing is paused or the service is disposed, then
        /// clears the task so a later RunQueue can start a new one.
        /// </summary>
        private async Task ProcessQueue() {
            // loop while there are items in queue and _processing is set to true
            while (_processing && !_disposing && _queue.TryDequeue(out var queueItem)) {
                try {
                    // A failure on one item is logged and the loop moves on to the next item.
                    await ProcessQueueItem(queueItem); // get file thumbnail bytes and send to callback
                }
                catch (Exception ex) {
                    _logger.Warning("Error while processing index file thumbnail", ex);
                }
            }

            // indicates that the queue task completed
            StopQueue();

            // items or a restart that arrived before the task was cleared need a new task
            if (_processing && !_disposing && !_queue.IsEmpty) {
                RunQueue();
            }
        }

        private async Task ProcessQueueItem(ThumbnailQueueItem queueItem) {
            // skip if file has been deleted during this time
            if (!_fileSystem.FileExists(queueItem.AbsolutePath)) {
                // The file may have been removed after it was queued.
                return;
            }

            // get thumbnail bytes
            var thumbnailBytes = _thumbnailService.GetShellThumbnailBytes(queueItem.AbsolutePath);

            // run the item through the aggregator (let it decide when to call the callback)
            await _batchAggregator.ProcessItem(new BatchAggregatorItem(queueItem, thumbnailBytes));
        }

        /// <summary>
        ///     Process a batch of items by reporting the results to the receiver callback.
        /// </summary>
        /// <param name="batchItems">The array of batch aggregator items to process.</param>
        private async Task ProcessBatchItems(BatchAggregatorItem[] batchItems) {
            // Without a registered callback, thumbnails built so far are thrown away.
            if (_changesCallback == null) {
                return;
            }

            var changesDictionary = GroupBatchItemsByLocker(batchItems);

            foreach (var changes in changesDictionary) {
                // One callback call per locker, awaited in turn.
                await _changesCallback.ProcessBatchItems(changes.Key, changes.Value.ToArray());
            }
        }

        private Dictionary<Guid, List<FileIconChanges>> GroupBatchItemsByLocker(BatchAggregatorItem[] batchItems) {
            var changesDictionary = new Dictionary<Guid, List<FileIconChanges>>();

            // categorize into the specific locker group
            foreach (var item in batchItems) {
                if (!changesDictionary.TryGetValue(item.ParentLockerId, out var groupList)) {
                    groupList = new List<FileIconChanges>();
                    changesDictionary.Add(item.ParentLockerId, groupList);
                }

                var fileIconChanges = new FileIconChanges {
                    CloudID = item.CloudId,
                    RelativePath = item.RelativePath,
                    IconData = item.IconBytes
                };

                groupList.Add(fileIconChanges);
            }

            return changesDictionary;
        }

        /// <summary>
        ///     Pauses queue processing until <see cref="Restart"/> is called.
        /// </summary>
        public void Pause() {
            // Items stay queued; the running loop ends after its current item.
            _processing = false;
        }

        /// <summary>
        ///     Stops queue processing and clears the queue.
        /// </summary>
        public void Stop() {
            _processing = false;

            // Stops running and drops all queued items.
            _queue.Clear();

            StopQueue();
        }

        /// <summary>
        ///     (Re)starts queue processing, which also continues the queue processing loop.
        /// </summary>
        public void Restart() {
            _processing = true;

            RunQueue();
        }

        /// <summary>
        ///     Clears all retrieval queue items.
        /// </summary>
        public void ClearQueue() {
            _queue.Clear();
        }

        /// <summary>
        ///     Disposes of and stops the service.
        /// </summary>
        public void Dispose() {
            // Further retrieval calls return at once and the running loop ends at its next check.
            _disposing = true;

            _queue.Clear();
        }

        /// <summary>
        /// Carries an item's locker id, absolute path for reading and relative path for reporting.
        /// </summary>
        private class ThumbnailQueueItem {
            public ThumbnailQueueItem(
                Guid parentLockerId,
                string absolutePath,
                string relativePath,
                Guid cloudId
            ) {
                ParentLockerId = parentLockerId;
                AbsolutePath = absolutePath;
                RelativePath = relativePath;
                CloudId = cloudId;
            }

            public Guid ParentLockerId { get; }

            public string AbsolutePath { get; }

            public string RelativePath { get; }

            public Guid CloudId { get; }
        }

        private class BatchAggregatorItem: ThumbnailQueueItem {
            public BatchAggregatorItem(
                ThumbnailQueueItem thumbnailQueueItem,
                byte[] iconBytes
            ) : this(
                thumbnailQueueItem.ParentLockerId,
                thumbnailQueueItem.AbsolutePath,
                thumbnailQueueItem.RelativePath,
                thumbnailQueueItem.CloudId,
                iconBytes
            ) { }

            public BatchAggregatorItem(
                Guid parentLockerId,
                string absolutePath,
                string relativePath,
                Guid cloudId,
                byte[] iconBytes
            ) : base(
                parentLockerId,
                absolutePath,
                relativePath,
                cloudId
            ) {
                IconBytes = iconBytes;
            }

            public byte[] IconBytes { get; }
        }

        /// <summary>
        /// Turns aggregator callbacks, single or batched, into one grouped report per locker.
        /// </summary>
        private class BatchAggregatorCallback: IBatchAggregatorCallback<BatchAggregatorItem> {
            private readonly FileThumbnailRetrievalService _parent;

            public BatchAggregatorCallback(FileThumbnailRetrievalService parent) {
                _parent = parent;
            }

            public Task SingleItemCallback(BatchAggregatorItem item) {
                // A single item goes the same way as a batch of one.
                return _parent.ProcessBatchItems(new[] { item });
            }

            public Task ItemBatchCallback(BatchAggregatorItem[] items) {
                return _parent.ProcessBatchItems(items);
            }
        }
    }
}
