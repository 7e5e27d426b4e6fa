/*
 * Polls the sync root volume's change journal on a timer and publishes, for each poll, one
 * aggregated change per item under the sync root. The constructor builds a connectable pipeline:
 * each tick calls GetEntries, empty batches are dropped, and each remaining batch waits at the
 * sync barrier and the debug delay point before subscribers receive it. Start opens the drive
 * handle, records the journal's next USN, builds the file ID cache and connects the pipeline. Stop
 * disconnects the pipeline and releases the handle. On every poll GetEntries refreshes the shared
 * file ID cache and updates IsIdle.
 */
using System;
using System.IO;
using System.Linq;
using R3;
using EvriLix.FileSystem.ChangeJournal;
using EvriLix.FileSystem.ChangeJournal.Natives;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Utility.Handles;

namespace EvriLix.FileSystem.Services;

public class FileJournalWatcher : IFileJournalWatcher, IDisposable
{
    #region private vars

    private readonly IFileIdCache _fileIdCache;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    private readonly ConnectableObservable<JournalChange[]> _changes;
    /// <summary>
    /// Receives a value from GetEntries on every poll and one final value from Stop.
    /// </summary>
    private readonly Subject<bool> _isIdleSubject = new();

    /// <summary>
    /// Holds the drive handle from Start until Stop or Dispose; the journal is read through it.
    /// </summary>
    private SafeHandleReference _driveHandleReference;
    private ChangeJournalAccess _journalAccess;
    private Usn _currentUsn;
    /// <summary>
    /// True once a record has been consumed. The next read starts at _currentUsn, which is that
    /// record's own USN, so the first entry returned is skipped.
    /// </summary>
    private bool _skipSeen;
    /// <summary>
    /// Connection to the published pipeline; it is non-null exactly while the watcher is running.
    /// </summary>
    private IDisposable _connection;

    /// <summary>
    /// Tracks whether the previous polling cycle returned no filtered journal changes.
    /// </summary>
    private bool _wasLastBatchEmpty;

    #endregion private vars

    #region constructor

    /// <summary>
    /// Uses a poll interval of one second.
    /// </summary>
    public FileJournalWatcher(IFileIdCache fileIdCache, ISyncRootPathProvider pathProvider, ICloudFilterApiV4 cloudFilterApi, ITimeProvidersSource timeProvidersSource, ISyncBarrier syncBarrier, IDebugDelayService debugDelayService)
        : this(fileIdCache, pathProvider, cloudFilterApi, timeProvidersSource, syncBarrier, debugDelayService, pollInterval: TimeSpan.FromSeconds(1))
    {
    }

    public FileJournalWatcher(IFileIdCache fileIdCache, ISyncRootPathProvider pathProvider, ICloudFilterApiV4 cloudFilterApi, ITimeProvidersSource timeProvidersSource, ISyncBarrier syncBarrier, IDebugDelayService debugDelayService, TimeSpan pollInterval)
    {
        _fileIdCache = fileIdCache;
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;

        // Publish keeps the pipeline idle until Start connects it. All subscribers then share one
        // polling loop instead of each starting its own.
        _changes = Observable.Interval(pollInterval, timeProvidersSource.Default, cancellationToken: default)
            .Select(_ => GetEntries())
            .Where(x => x.Length > 0)
            .SelectAwait(async (batch, ct) =>
            {
                await _syncBarrier.CheckAsync(SyncBarrierPoint.FileWatcherAggregatedJournalChanges, ct).ConfigureAwait(continueOnCapturedContext: false);
                await _debugDelayService.DelayAsync(DebugDelayPoint.FileWatcherJournalChangesConsumed, ct).ConfigureAwait(continueOnCapturedContext: false);
                return batch;
            }, AwaitOperation.Sequential, configureAwait: true, cancelOnCompleted: false)
            .Publish();
    }

    #endregion constructor

    public Observable<JournalChange[]> Changes => _changes;

    /// <summary>
    /// Emits true when two consecutive polling cycles return no filtered changes.
    /// Ideal for gating actions that should only run when the watcher is idle.
    /// </summary>
    public Observable<bool> IsIdle => _isIdleSubject;

    #region IWatcher

    public bool IsRunning => _connection != null;

    /// <summary>
    /// Returns at once if already running, so a second Start does not reopen handles or rebuild the
    /// cache.
    /// </summary>
    public void Start()
    {
        if (IsRunning)
        {
            return;
        }

        _driveHandleReference = _pathProvider.GetSyncRootDriveHandle();
        // This handle is opened with no access rights, serves only the sync root info query, and
        // is disposed when Start returns.
        using var syncRootHandle = new SafeWin32FileHandle(_pathProvider.GetRootPath(), DesiredAccess.None, FileShare.Read | FileShare.Write | FileShare.Delete, false, true);
        _ = _cloudFilterApi.GetStandardSyncRootInfo(syncRootHandle);

        _journalAccess = new ChangeJournalAccess(_driveHandleReference, null);
        // Starts at the journal's next USN, so history from before Start is never reported. It is
        // taken before the cache is built, so changes made during the build are not lost.
        _currentUsn = _journalAccess.Data.NextUSN;
        _fileIdCache.Build();
        // Nothing has been read from the new start USN yet, so nothing is skipped. Resetting the
        // empty-batch flag means IsIdle needs two empty polls after every Start.
        _skipSeen = false;
        _wasLastBatchEmpty = false;
        _connection = _changes.Connect();
    }

    #endregion IWatcher

    #region private methods

    /// <summary>
    /// Runs on every tick, including ticks that produce nothing, so IsIdle is updated even when the
    /// pipeline later drops an empty batch.
    /// </summary>
    private JournalChange[] GetEntries()
    {
        // The journal read is filtered by this mask, so only records carrying one of these reasons
        // reach the aggregation.
        const ChangeReason reasonMask = ChangeReason.BasicInfoChange
                                        | ChangeReason.Close
                                        | ChangeReason.DataExtend
                                        | ChangeReason.DataOverwrite
                                        | ChangeReason.DataTruncation
                                        | ChangeReason.FileCreate
                                        | ChangeReason.FileDelete
                                        | ChangeReason.RenameNewName
                                        | ChangeReason.RenameOldName
                                        | ChangeReason.ReparsePointChange;

        var entries = _journalAccess.GetEntries(_currentUsn, reasonMask, true, TimeSpan.FromMinutes(1));
        if (_skipSeen)
        {
            entries = entries.Skip(1);
        }

        // Refreshed after reading but before filtering, so that items created in this same window
        // count as under the root. The records' items known before it still count, so that an item
        // deleted or moved out in this window is reported.
        var read = entries.ToArray();
        // Reading the entries into an array above lets the same batch be walked twice, here and in
        // AggregateEntries.
        var knownBeforeRefresh = read.OfType<ChangeJournalEntryVersion2or3>().Select(entry => entry.ReferenceNumber).Where(_fileIdCache.ItemsUnderSyncRoot.ContainsKey).ToHashSet();
        // Refresh tracks its own journal position, separate from _currentUsn.
        _fileIdCache.Refresh();

        var filteredChanges = AggregateEntries(read, _fileIdCache, knownBeforeRefresh, _pathProvider, ref _currentUsn, ref _skipSeen);
        var isEmpty = filteredChanges.Length == 0;
        // Example: polls that return 0, 0, 3, 0 and 0 changes emit false, true, false, false and
        // true.
        _isIdleSubject.OnNext(isEmpty && _wasLastBatchEmpty);
        _wasLastBatchEmpty = isEmpty;
        return filteredChanges;
    }

    /// <summary>
    /// Folds records per file ID, keeping the first record, the latest record, and the OR of their
    /// mapped change types and raw reasons. It then derives the trash and move flags from the
    /// parent IDs. The ref parameters let the caller's read position and skip flag advance.
    /// </summary>
    internal static JournalChange[] AggregateEntries(System.Collections.Generic.IEnumerable<ChangeJournalEntry> entries, IFileIdCache fileIdCache, System.Collections.Generic.HashSet<FileId> knownBeforeRefresh, ISyncRootPathProvider pathProvider, ref Usn currentUsn, ref bool skipSeen)
    {
        var aggregator = new System.Collections.Generic.Dictionary<FileId, (JournalChange First, JournalChange Latest, FileJournalChangeType Changes, JournalChangeReason RawReason)>();

        foreach (var entry in entries.OfType<ChangeJournalEntryVersion2or3>())
        {
            // Advanced for every record, even one filtered out below, so it is not read again on
            // the next poll.
            currentUsn = entry.UniqueSequenceNumber;
            skipSeen = true;

            // An item counts if it is under the root now or was known before this poll's Refresh.
            // The sync root itself is never reported.
            if ((fileIdCache.ItemsUnderSyncRoot.ContainsKey(entry.ReferenceNumber) || knownBeforeRefresh.Contains(entry.ReferenceNumber)) && entry.ReferenceNumber != pathProvider.GetSyncRootFileId())
            {
                var journalChange = new JournalChange
                {
                    FileId = entry.ReferenceNumber,
                    Changes = (FileJournalChangeType)(ChangeJournalHelpers.MapChangesEnum(entry.Reason)),
                    RawReason = entry.Reason,
                    Attributes = (FileAttributesEx)entry.Attributes,
                    ParentId = entry.ParentReferenceNumber,
                    Timestamp = entry.TimeStamp,
                };

                if (aggregator.TryGetValue(journalChange.FileId, out var existing))
                {
                    // Keeps the original first record and replaces the latest, so the output
                    // carries the most recent attributes, parent and timestamp.
                    aggregator[journalChange.FileId] = (existing.First, journalChange, existing.Changes | journalChange.Changes, existing.RawReason | journalChange.RawReason);
                }
                else
                {
                    aggregator[journalChange.FileId] = (journalChange, journalChange, journalChange.Changes, journalChange.RawReason);
                }
            }
        }

        var trashBinFileId = pathProvider.GetTrashBinFileId();
        var result = new System.Collections.Generic.List<JournalChange>(aggregator.Count);

        foreach (var (_, (first, latest, changes, rawReason)) in aggregator)
        {
            var aggregatedChanges = changes;

            // Judged only on the latest parent, so an item moved into the trash bin and back out
            // within one poll is not marked.
            if (latest.ParentId == trashBinFileId)
            {
                aggregatedChanges |= FileJournalChangeType.MovedToTrash;
            }

            // Example: a move across folders yields a RenameOldName record under old parent P and
            // a RenameNewName record under new parent Q. The first record's parent is P and the
            // latest's is Q, so Move is added.
            if (latest.ParentId != first.ParentId)
            {
                aggregatedChanges |= FileJournalChangeType.Move;
            }

            // Items whose combined change type is still Unknown are left out of the batch.
            if (aggregatedChanges != FileJournalChangeType.Unknown)
            {
                result.Add(latest with { Changes = aggregatedChanges, RawReason = rawReason, ParentId = latest.ParentId });
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// The null checks let Stop run when already stopped, and it still emits true on IsIdle in that
    /// case.
    /// </summary>
    public void Stop()
    {
        _connection?.Dispose();
        _connection = null;

        _driveHandleReference?.Dispose();
        _driveHandleReference = null;

        _isIdleSubject.OnNext(true); // Guaranteed last element
    }

    /// <summary>
    /// Releases the connection and the drive handle like Stop does, but emits nothing on IsIdle and
    /// leaves the fields set.
    /// </summary>
    public void Dispose()
    {
        _driveHandleReference?.Dispose();
        _connection?.Dispose();
    }

    #endregion private methods
}
