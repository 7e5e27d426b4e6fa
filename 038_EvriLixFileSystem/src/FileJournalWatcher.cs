/*
 * Polls the volume's change journal on a timer and publishes, per tick, one merged change per file
 * id under the sync root. Start opens the drive handle, records the journal ID and cursor, builds
 * the file-id cache, and only then connects the published poll pipeline. Each tick runs
 * GetEntries, which admits the cursor, reads records from it, refreshes the cache view and folds
 * the records through AggregateEntries, which advances the shared cursor fields by ref. A separate
 * drain stream expands pending cache subtrees off the polling thread, and idle is signalled after
 * two consecutive empty admitted batches.
 */
using Microsoft.Win32.SafeHandles;
// ReSharper disable InconsistentlySynchronizedField
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;

namespace EvriLix.FileSystem {
  public class FileJournalWatcher : IFileJournalWatcher {
    private readonly IFileIdCache _fileIdCache;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    /// <summary>
    /// Hot, published pipeline: nothing polls until Start calls Connect, and empty batches are
    /// filtered out before the barrier and debug delay are awaited.
    /// </summary>
    private readonly ConnectableObservable<JournalChange[]> _changes;
    private readonly IDisposable _drainSubscription;
    /// <summary>
    /// Raised by GetEntries when the cache view still has pending subtrees; with
    /// AwaitOperation.Drop, a request that arrives while an expansion is running is discarded, so
    /// expansions never overlap.
    /// </summary>
    private readonly Subject<Unit> _drainRequests = new();
    private readonly Subject<bool> _isIdleSubject = new();

    private SafeHandleReference _driveHandleReference = null!;
    private ChangeJournalAccess _journalAccess = null!;
    private ulong _journalId;
    /// <summary>
    /// The USN of the last record consumed, or the journal's NextUSN after a start or cursor reset.
    /// </summary>
    private Usn _currentUsn;
    /// <summary>
    /// True once the record at _currentUsn has been processed, so the next read drops its first
    /// record instead of reporting it twice.
    /// </summary>
    private bool _skipSeen;

    private IDisposable? _connection;
    private bool _wasLastBatchEmpty;

    public FileJournalWatcher(
      IFileIdCache fileIdCache,
      ISyncRootPathProvider pathProvider,
      ITimeProvidersSource timeProvidersSource,
      ISyncBarrier syncBarrier,
      IDebugDelayService debugDelayService,
      IExceptionHandler<FileJournalWatcher> exceptionHandler
    ) : this(fileIdCache, pathProvider, timeProvidersSource, syncBarrier, debugDelayService, exceptionHandler, TimeSpan.FromSeconds(1)) {
    }

    public FileJournalWatcher(
      IFileIdCache fileIdCache,
      ISyncRootPathProvider pathProvider,
      ITimeProvidersSource timeProvidersSource,
      ISyncBarrier syncBarrier,
      IDebugDelayService debugDelayService,
      IExceptionHandler<FileJournalWatcher> exceptionHandler,
      TimeSpan pollInterval
    ) {
      _fileIdCache = fileIdCache;
      _pathProvider = pathProvider;
      _syncBarrier = syncBarrier;
      _debugDelayService = debugDelayService;
      // GetEntries runs synchronously on each interval tick, and a batch is emitted only after the
      // sync barrier check and the debug delay complete.
      _changes = Observable.Interval(pollInterval, timeProvidersSource.Default)
        .Select(_ => GetEntries())
        .Where(x => x.Length > 0)
        .SelectAwait(async (batch, ct) => {
          await _syncBarrier.CheckAsync(SyncBarrierPoint.JournalWatcher, ct).ConfigureAwait(false);
          await _debugDelayService.DelayAsync(DebugDelayPoint.JournalWatcher, ct).ConfigureAwait(false);
          return batch;
        })
        .Publish();
      _drainSubscription = _drainRequests.SelectAwait(ct => new ValueTask(Task.Run(_fileIdCache.ExpandPendingSubtrees, ct)), AwaitOperation.Drop, false)
        .SubscribeHandled(exceptionHandler);
    }

    public Observable<JournalChange[]> Changes => _changes;
    public Observable<bool> IsIdle => _isIdleSubject;
    public bool IsRunning => _connection != null;

    /// <summary>
    /// Repeated calls while connected do nothing; after Stop this reopens the handle and starts
    /// from the journal's current NextUSN.
    /// </summary>
    public void Start() {
      if (IsRunning) {
        return;
      }

      _driveHandleReference = _pathProvider.GetSyncRootDriveHandle();
      // The cursor is taken from NextUSN before the cache is built, so changes made during the
      // build may appear again in the first batch instead of being lost.
      _journalAccess = new ChangeJournalAccess(_driveHandleReference);
      _journalId = _journalAccess.Data.ID;
      _currentUsn = _journalAccess.Data.NextUSN;
      _fileIdCache.Build();
      DeleteStaleHistoryCursor();
      _skipSeen = false;
      _wasLastBatchEmpty = false;
      // Connecting starts the interval, so the first poll always sees a built cache.
      _connection = _changes.Connect();
    }

    private JournalChange[] GetEntries() {
      // When the cursor is rejected, no records are read and the idle signal is not updated for
      // this tick.
      if (!TryAdmitCursor()) {
        _fileIdCache.Refresh();
        return [];
      }

      var entries = _journalAccess.GetEntries(_currentUsn,
        ChangeReason.Close |
        ChangeReason.BasicInfoChange |
        ChangeReason.DataExtend |
        ChangeReason.DataOverwrite |
        ChangeReason.DataTruncation |
        ChangeReason.FileCreate |
        ChangeReason.FileDelete |
        ChangeReason.RenameNewName |
        ChangeReason.RenameOldName |
        ChangeReason.ReparsePointChange,
        true,
        TimeSpan.FromMinutes(1));

      if (_skipSeen) {
        entries = entries.Skip(1);
      }

      _fileIdCache.Refresh();
      var fileIdView = _fileIdCache.Current;

      // Moves _currentUsn to the last record read and sets _skipSeen when any record was read, so
      // the next tick resumes from there.
      var fileJournalChanges = AggregateEntries(entries, fileIdView, _pathProvider, ref _currentUsn, ref _skipSeen);

      if (!fileIdView.PendingSubtrees.IsEmpty) {
        _drainRequests.OnNext(Unit.Default);
      }

      var isEmpty = fileJournalChanges.Length == 0;
      // For example, an empty batch after a non-empty one emits false, and a second empty batch in
      // a row emits true.
      _isIdleSubject.OnNext(isEmpty && _wasLastBatchEmpty);
      _wasLastBatchEmpty = isEmpty;

      return fileJournalChanges;
    }

    // Checks the cursor against the live journal. Unless the journal is only temporarily unavailable,
    // a rejected cursor moves to the journal's next record.
    private bool TryAdmitCursor() {
      _journalAccess.RefreshJournalData();
      var journal = _journalAccess.Data;
      // Compares the stored journal ID and cursor against the live journal's ID and its FirstUSN
      // to MaximumUSN range.
      var (admit, gap) = FileIdCache.CheckCursor(_journalId, _currentUsn,
        journal.ID, journal.FirstUSN, journal.MaximumUSN);
      if (admit) return true;
      // The cursor is kept unchanged so the same records are retried on the next tick.
      if (gap == FileIdCacheGaps.JournalUnavailable) return false;

      // Records between the old cursor and NextUSN are never read; _skipSeen is cleared because no
      // record at the new cursor has been processed yet.
      _journalId = journal.ID;
      _currentUsn = journal.NextUSN;
      _skipSeen = false;
      return false;
    }

    /// <summary>
    /// Only version 2 or 3 records are considered. Every such record advances the cursor, even when
    /// it is dropped by the sync-root filters, so filtered records are not read again.
    /// </summary>
    internal static JournalChange[] AggregateEntries(
      IEnumerable<ChangeJournalEntry> entries,
      FileIdCacheView fileIdView,
      ISyncRootPathProvider pathProvider,
      ref Usn currentUsn,
      ref bool skipSeen
    ) {
      var aggregatedChanges = new Dictionary<FileId, (JournalChange Initial, JournalChange Current, FileJournalChangeType CumulativeFlags, JournalChangeReason RawReasonFlags)>();

      foreach (var journalEntry in entries.OfType<ChangeJournalEntryVersion2or3>()) {
        currentUsn = journalEntry.UniqueSequenceNumber;
        skipSeen = true;

        if (journalEntry.ReferenceNumber == pathProvider.GetSyncRootFileId()) continue;   // drop sync root's journal entries
        if (!fileIdView.IsUnderSyncRoot(journalEntry.ParentReferenceNumber)) continue;

        var reason = journalEntry.Reason;
        var note = new JournalChange {
          FileId = journalEntry.ReferenceNumber,
          Changes = ChangeJournalHelpers.MapChangesEnum(reason),
          RawReason = reason,
          Attributes = (FileAttributesEx)journalEntry.Attributes,
          ParentId = journalEntry.ParentReferenceNumber,
          Timestamp = journalEntry.TimeStamp,
        };

        // Keeps the first and latest record per file id and ORs their flags, e.g. a create
        // followed by a rename yields Initial = create record, Current = rename record, and both
        // change flags.
        if (aggregatedChanges.TryGetValue(note.FileId, out var existing)) {
          aggregatedChanges[note.FileId] = (existing.Initial, note, existing.CumulativeFlags | note.Changes, existing.RawReasonFlags | note.RawReason);
        } else {
          aggregatedChanges[note.FileId] = (note, note, note.Changes, note.RawReason);
        }
      }

      var fileJournalChanges = new List<JournalChange>(aggregatedChanges.Count);

      foreach (var (_, (initial, current, cumulativeFlags, rawReasonFlags)) in aggregatedChanges) {
        var changesFlag = cumulativeFlags;

        // Journal has no events when reparenting a folder, so we detect it here
        if (current.ParentId != initial.ParentId) {
          changesFlag |= FileJournalChangeType.ParentIdChange;
        }

        // Files whose merged flags map to no change and whose parent did not move are dropped.
        if (changesFlag != FileJournalChangeType.NoChange) {
          fileJournalChanges.Add(current with {
            Changes = changesFlag,
            RawReason = rawReasonFlags,
            ParentId = current.ParentId,
          });
        }
      }

      return fileJournalChanges.ToArray();
    }

    /// <summary>
    /// Emits idle true so observers are not left waiting on a stopped watcher.
    /// </summary>
    public void Stop() {
      _connection?.Dispose();
      _connection = null;

      _driveHandleReference?.Dispose();
      _driveHandleReference = null!;

      _isIdleSubject.OnNext(true);
    }

    public void Dispose() {
      _driveHandleReference?.Dispose();
      _connection?.Dispose();
      _drainSubscription.Dispose();
      _drainRequests.Dispose();
    }

    /// <summary>
    /// A missing file or an IO or access failure during deletion is ignored so Start continues.
    /// </summary>
    private static void DeleteStaleHistoryCursor() {
      try {
        var path = Path.Combine(AppConstants.APP_DATA_PATH, "delete-history-cursor.json");

        if (File.Exists(path)) {
          File.Delete(path);
        }
      } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
      }
    }
  }
}
