/*
 * Collects per-file sync progress updates and forwards them through a BatchAggregator that calls
 * back with either a single item or an array of items. A single item goes straight to the caller's
 * single-file callback. A batch is grouped by locker ID, with case-insensitive duplicate file
 * names removed and the highest progress kept for each locker. The multiple-files callback is then
 * awaited once for each locker. Both callbacks are supplied by the caller and are guarded against
 * null.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Aggregation;

#endregion

namespace EvriLix.Cloud.Service
{
	public class CloudFileProgressUpdateAggregator
	{
		private readonly BatchAggregator<NLCloudStackItem> _batchAggregator;
		private readonly Func<Guid, double, NLCloudFile, Task> _updateSingleFileStatusCallback;
		private readonly Func<Guid, double, NLCloudFile[], Task> _updateMultipleFilesSyncStatusCallback;

		private static readonly TimeSpan BATCH_SEND_DELAY = TimeSpan.FromSeconds(1);

		/// <summary>
		/// To split status updates between multiple collections we must chain a callback for updating single file status together with a callback for updating collection of files.
		/// </summary>
		public CloudFileProgressUpdateAggregator([NotNull] Func<Guid, double, NLCloudFile, Task> updateSingleFileStatusCallback,
			[NotNull] Func<Guid, double, NLCloudFile[], Task> updateMultipleFilesSyncStatusCallback)
		{
			Guard.NotNull(updateSingleFileStatusCallback, nameof(updateSingleFileStatusCallback));
			Guard.NotNull(updateMultipleFilesSyncStatusCallback, nameof(updateMultipleFilesSyncStatusCallback));

			// AggregatorCallbacks keeps a reference back to this instance, so the aggregator's
			// callbacks can reach the private UpdateSingleFileStatus and SendCollectedBatchStatus
			// methods.
			_batchAggregator = new BatchAggregator<NLCloudStackItem>(new AggregatorCallbacks(this), BATCH_SEND_DELAY);
			_updateSingleFileStatusCallback = updateSingleFileStatusCallback;
			_updateMultipleFilesSyncStatusCallback = updateMultipleFilesSyncStatusCallback;
		}

		/// <summary>
		/// Packs the arguments into one NLCloudStackItem and awaits ProcessItem; which callback
		/// then runs, if any, is decided by the BatchAggregator.
		/// </summary>
		public async Task UpdateSingleFileSyncStatus(Guid lockerId, double totalProgress, NLCloudFile file)
		{
			await _batchAggregator.ProcessItem(new NLCloudStackItem()
			{
				LockerId = lockerId,
				TotalProgress = totalProgress,
				File = file
			});
		}

		/// <summary>
		/// Example: (L1, 0.3, a.txt), (L1, 0.7, A.TXT), (L2, 0.5, b.txt) gives L1 with 0.7 and
		/// [a.txt], and L2 with 0.5 and [b.txt]. The first item seen for a locker seeds its
		/// progress, so even all-negative values produce a correct maximum.
		/// </summary>
		private NLCloudLockerItemsCollection[] GroupItemsByLocker(NLCloudStackItem[] items)
		{
			var tempFileLockerDictionary = new Dictionary<Guid, AggregatedLockerFileList>();
			foreach (var item in items)
			{
				if (!tempFileLockerDictionary.ContainsKey(item.LockerId))
				{
					tempFileLockerDictionary.Add(item.LockerId, new AggregatedLockerFileList()
					{
						TotalProgress = item.TotalProgress,
						Files = new List<NLCloudFile>()
					});
				}

				// The first file with a given name wins; a later duplicate is dropped, but its
				// progress still counts toward the locker maximum below.
				AddFileToListIfNoDuplicateExists(tempFileLockerDictionary[item.LockerId].Files, item.File);

				// Keep track of the highest total progress for each locker.
				if (item.TotalProgress > tempFileLockerDictionary[item.LockerId].TotalProgress)
				{
					tempFileLockerDictionary[item.LockerId].TotalProgress = item.TotalProgress;
				}
			}

			// To aggregate we discard of original order.
			return tempFileLockerDictionary.SelectToArray(lockerGroup => new NLCloudLockerItemsCollection()
			{
				LockerId = lockerGroup.Key,
				TotalProgress = lockerGroup.Value.TotalProgress,
				Files = lockerGroup.Value.Files.ToArray()
			});
		}

		private void AddFileToListIfNoDuplicateExists(List<NLCloudFile> list, NLCloudFile file)
		{
			// This is a linear scan, so the cost grows with the square of the number of files per
			// locker in a batch.
			if (list.Any(f => NlCloudFilesAreEqual(file, f)))
			{
				return;
			}

			list.Add(file);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private bool NlCloudFilesAreEqual(NLCloudFile file1, NLCloudFile file2)
		{
			// We assume files with the same name also resolve to the same path.
			return file1.Name.EqualsIgnoringCaseInvariantCulture(file2.Name);
		}

		private async Task UpdateSingleFileStatus(NLCloudStackItem item)
		{
			await _updateSingleFileStatusCallback(item.LockerId,
			                                      item.TotalProgress,
			                                      item.File);
		}

		private async Task SendCollectedBatchStatus(NLCloudStackItem[] items)
		{
			var groupedItems = GroupItemsByLocker(items);
			// The callbacks run one after another; if one throws, the lockers after it in this
			// batch are not sent.
			foreach (var metaFileItemGroup in groupedItems)
			{
				// It's not possible to determine the cumulative progress for each file, so we take the highest-value one as most probable.
				// Max file progress is the only way to measure the progress of the group.
				await _updateMultipleFilesSyncStatusCallback(metaFileItemGroup.LockerId,
				                                             metaFileItemGroup.TotalProgress,
				                                             metaFileItemGroup.Files);
			}
		}

		private struct NLCloudStackItem
		{
			public Guid LockerId;
			public double TotalProgress;
			public NLCloudFile File;
		}

		private struct NLCloudLockerItemsCollection
		{
			public Guid LockerId;
			public double TotalProgress;
			public NLCloudFile[] Files;
		}

		/// <summary>
		/// This is a class rather than a struct, because the dictionary indexer would return a copy
		/// of a struct value, and the assignment to TotalProgress in GroupItemsByLocker would not
		/// compile.
		/// </summary>
		private class AggregatedLockerFileList
		{
			public double TotalProgress;
			public List<NLCloudFile> Files;
		}

		#region Nested Types

		/// <summary>
		/// Adapts the aggregator's callback interface to this class's private methods, returning
		/// their tasks unchanged.
		/// </summary>
		private sealed class AggregatorCallbacks : IBatchAggregatorCallback<NLCloudStackItem>
		{
			#region Fields

			private readonly CloudFileProgressUpdateAggregator _parent;

			#endregion

			#region Constructors

			public AggregatorCallbacks(CloudFileProgressUpdateAggregator parent)
			{
				_parent = parent;
			}

			#endregion

			#region Methods

			public Task SingleItemCallback(NLCloudStackItem item)
			{
				return _parent.UpdateSingleFileStatus(item);
			}

			public Task ItemBatchCallback(NLCloudStackItem[] items)
			{
				return _parent.SendCollectedBatchStatus(items);
			}

			#endregion
		}
		#endregion
	}
}
