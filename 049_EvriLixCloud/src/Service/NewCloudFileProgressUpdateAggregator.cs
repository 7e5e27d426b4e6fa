/*
 * Feeds per-file sync progress reports into a BatchAggregator built with a one-second delay, and
 * turns what it hands back into calls to the two callbacks given to the constructor. A single item
 * that reaches the single-item callback is forwarded unchanged. A batch is grouped by locker:
 * files whose path matches one already kept are dropped, and the highest total progress is kept.
 * Each locker's group then goes to the multi-file callback, with one awaited call after another.
 * The nested AggregatorCallbacks object links the aggregator back to this instance's private
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Aggregation;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Service {
    public class NewCloudFileProgressUpdateAggregator {
        static readonly TimeSpan BATCH_SEND_DELAY = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Receives every report and calls back through AggregatorCallbacks with either one item or
        /// an array of items.
        /// </summary>
        readonly BatchAggregator<NLCloudStackItem> _batchAggregator;

        readonly
            Func<Guid, double, RalveRiaFileInfo, Task>
            _updateSingleFileStatusCallback;

        readonly Func<Guid, double, RalveRiaFileInfo[], Task>
            _updateMultipleFilesSyncStatusCallback;

        public NewCloudFileProgressUpdateAggregator(
            Func<Guid, double, RalveRiaFileInfo, Task>
                updateSingleFileStatusCallback,
            Func<Guid, double, RalveRiaFileInfo[], Task>
                updateMultipleFilesSyncStatusCallback) {
            Guard.NotNull(updateSingleFileStatusCallback,
                nameof(updateSingleFileStatusCallback));
            Guard.NotNull(updateMultipleFilesSyncStatusCallback,
                nameof(updateMultipleFilesSyncStatusCallback));

            _batchAggregator =
                new BatchAggregator<NLCloudStackItem>(
                    new AggregatorCallbacks(this), BATCH_SEND_DELAY);
            _updateSingleFileStatusCallback = updateSingleFileStatusCallback;
            _updateMultipleFilesSyncStatusCallback =
                updateMultipleFilesSyncStatusCallback;
        }

        /// <summary>
        /// Wraps the report into a stack item and awaits the aggregator; nothing is sent to a
        /// callback directly from here.
        /// </summary>
        public async Task UpdateSingleFileSyncStatus(Guid lockerId,
            double totalProgress,
            RalveRiaFileInfo file) {
            await _batchAggregator.ProcessItem(
                new NLCloudStackItem {
                    LockerId = lockerId,
                    TotalProgress = totalProgress,
                    File = file
                });
        }

        /// <summary>
        /// Example: take the items (A, 0.2, x), (A, 0.5, x) and (B, 0.1, y), where both x files
        /// share a path. They give locker A with progress 0.5 and one file x, and locker B with
        /// progress 0.1 and file y. The first item for a locker sets its starting progress, and
        /// later items can only raise it.
        /// </summary>
        NLCloudLockerItemsCollection[] GroupItemsByLocker(
            NLCloudStackItem[] items) {
            var grouppedByLocker =
                new Dictionary<Guid, AggregatedLockerFileList>();

            foreach (var item in items) {
                if (!grouppedByLocker.ContainsKey(item.LockerId)) {
                    grouppedByLocker.Add(item.LockerId,
                        new AggregatedLockerFileList {
                            TotalProgress = item.TotalProgress,
                            Files = new List<RalveRiaFileInfo>()
                        });
                }

                // The first file seen for a path wins. Later reports for that path are dropped,
                // even if their other file data differs.
                AddFileToListIfNoDuplicateExists(grouppedByLocker[item.LockerId]
                    .Files, item.File);

                if (item.TotalProgress >
                    grouppedByLocker[item.LockerId].TotalProgress) {
                    grouppedByLocker[item.LockerId].TotalProgress =
                        item.TotalProgress;
                }
            }

            return grouppedByLocker.SelectToArray(lockerGroup =>
                new NLCloudLockerItemsCollection {
                    LockerId = lockerGroup.Key,
                    TotalProgress = lockerGroup.Value.TotalProgress,
                    Files = lockerGroup.Value.Files.ToArray()
                });
        }

        void AddFileToListIfNoDuplicateExists(
            List<RalveRiaFileInfo> list,
            RalveRiaFileInfo file) {
            // This is a linear scan, so grouping n files of one locker takes up to n squared
            // comparisons.
            if (list.Any(f => NlCloudFilesAreEqual(file, f))) {
                return;
            }

            list.Add(file);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool NlCloudFilesAreEqual(RalveRiaFileInfo file1, RalveRiaFileInfo file2) {
            // Only the path decides equality; the other fields of RalveRiaFileInfo are ignored.
            return file1.Path.EqualsIgnoringCaseInvariantCulture(file2.Path);
        }

        async Task UpdateSingleFileStatus(NLCloudStackItem item) {
            await _updateSingleFileStatusCallback(item.LockerId,
                item.TotalProgress,
                item.File);
        }

        async Task SendCollectedBatchStatus(NLCloudStackItem[] items) {
            var groupedItems = GroupItemsByLocker(items);

            // Each locker's callback is awaited before the next one starts, so an exception stops
            // the lockers that remain.
            foreach (var groupedItem in groupedItems) {
                await _updateMultipleFilesSyncStatusCallback(
                    groupedItem.LockerId, groupedItem.TotalProgress,
                    groupedItem.Files);
            }
        }

        struct NLCloudLockerItemsCollection {
            public Guid LockerId;

            public double TotalProgress;

            public RalveRiaFileInfo[] Files;
        }

        struct NLCloudStackItem {
            public Guid LockerId;

            public double TotalProgress;

            public RalveRiaFileInfo File;
        }

        /// <summary>
        /// This is a class and not a struct, so TotalProgress can be updated in place through the
        /// dictionary indexer.
        /// </summary>
        class AggregatedLockerFileList {
            public double TotalProgress;

            public List<RalveRiaFileInfo> Files;
        }

        /// <summary>
        /// Implements the aggregator's callback interface while UpdateSingleFileStatus and
        /// SendCollectedBatchStatus stay private to the outer class.
        /// </summary>
        sealed class AggregatorCallbacks
            : IBatchAggregatorCallback<NLCloudStackItem> {
            readonly NewCloudFileProgressUpdateAggregator _parent;

            public AggregatorCallbacks(
                NewCloudFileProgressUpdateAggregator parent) {
                _parent = parent;
            }

            public Task SingleItemCallback(NLCloudStackItem item) {
                return _parent.UpdateSingleFileStatus(item);
            }

            public Task ItemBatchCallback(NLCloudStackItem[] items) {
                return _parent.SendCollectedBatchStatus(items);
            }
        }
    }
}
