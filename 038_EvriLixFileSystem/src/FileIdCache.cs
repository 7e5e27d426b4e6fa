/*
 * Keeps a map of FileIds under the sync root and publishes it as immutable snapshots that readers
 * take without locking. Build scans the tree from the sync root's FileId. Refresh then replays the
 * USN change journal from a saved cursor so the map follows later changes, and
 * ExpandPendingSubtrees rescans directories that could not be read before. Every change to the map
 * runs between BeginEdit and CommitEdit while holding _writeGate, and each commit is published
 * with a volatile write. When the journal cursor cannot be used, a sticky gap is recorded on the
 * map instead of failing.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using System.IO;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ChangeReason = EvriLix.Shared.Data.JournalChangeReason;
namespace EvriLix.FileSystem;
internal partial class FileIdCache : IFileIdCache
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ILogger<FileIdCache> _logger;
    // * The mutable map, touched only while holding `_writeGate`.
    private readonly FileIdMap _map = new();
    private readonly object _writeGate = new();
    // * The published snapshot; swapped whole under the write gate, read lock-free.
    private FileIdCacheView _current = FileIdCacheView.NotBuilt;
    // * What state the map vouches for; these only ever move while `_writeGate` is held.
    private FileId _syncRootFileId;
    /// <summary>
    /// Id of the journal the cursor belongs to; 0 means none adopted yet, which CheckCursor lets
    /// match any journal id.
    /// </summary>
    private ulong _journalId;
    private Usn _lastProcessedUsn;
    /// <summary>
    /// True once the entry at _lastProcessedUsn has been applied, so the next read drops that entry
    /// instead of applying it twice.
    /// </summary>
    private bool _skipSeen;
    public FileIdCache(ISyncRootPathProvider pathProvider, ICloudFilterApiV4 cloudFilterApi, ILogger<FileIdCache> logger)
    {
        _pathProvider = pathProvider;
        _cloudFilterApi = cloudFilterApi;
        _logger = logger;
    }
    /// <summary>
    /// The volatile read pairs with the volatile write in Publish, so a reader sees either a fully
    /// committed view or the previous one.
    /// </summary>
    public FileIdCacheView Current => Volatile.Read(in _current);
    public void Build()
    {
        lock (_writeGate)
        {
            using (var driveHandle = _pathProvider.GetSyncRootDriveHandle())
            using (var rootDirectoryHandle = _pathProvider.GetSyncRootHandle())
            {
                _syncRootFileId = _cloudFilterApi.GetStandardSyncRootInfo(rootDirectoryHandle).SyncRootFileId;
                var journalAccess = new ChangeJournalAccess(driveHandle);
                var journalId = journalAccess.Data.ID;
                // NextUSN is read before the scan starts, so changes made while scanning still lie
                // after the cursor and get replayed by the Refresh call at the end.
                var nextUsn = journalAccess.Data.NextUSN;
                _map.BeginEdit();
                _map.Reset(_syncRootFileId);
                // Without a journal the tree is still scanned, but the map is flagged as unable to
                // follow changes.
                if (journalId == 0)
                {
                    _map.AddStickyGap(FileIdCacheGaps.NotTrackingChanges);
                }
                // Depth-first walk: the stack is handed to ScanDirectory, and the loop ends when
                // no directory FileId is left on it.
                var dirsToScan = new Stack<FileId>(new[] { _syncRootFileId });
                while (dirsToScan.TryPop(out var directoryFileId))
                {
                    ScanDirectory(driveHandle, directoryFileId, dirsToScan);
                }
                var view = _map.CommitEdit();
                _journalId = journalId;
                _lastProcessedUsn = nextUsn;
                // Nothing at NextUSN has been applied yet, so the first read must not skip an
                // entry.
                _skipSeen = false;
                Publish(view);
                _logger.LogInformation("FileId map built with {Count} items, gaps `{Gaps}`", _map.Count, view.Gaps);
            }
        }
        // Runs after the lock block ends; Refresh takes _writeGate itself.
        Refresh();
    }
    public void Refresh()
    {
        lock (_writeGate)
        {
            using (var driveHandle = _pathProvider.GetSyncRootDriveHandle())
            {
                var journalAccess = new ChangeJournalAccess(driveHandle);
                _map.BeginEdit();
                try
                {
                    // Entries are read only when the saved cursor is still valid for this journal;
                    // otherwise TryAdmitCursor has already recorded the gap.
                    if (TryAdmitCursor(journalAccess.Data))
                    {
                        ReadEntries(journalAccess);
                    }
                }
                finally
                {
                    // * Commit even unchanged: the per-row gaps may have moved, and the finally keeps the build or refresh from dying half-edited
                    Publish(_map.CommitEdit());
                }
            }
        }
    }
    public void ExpandPendingSubtrees()
    {
        // Works from the published snapshot, so pending ids added after this read wait for the
        // next call.
        var pendingSubtrees = Current.PendingSubtrees;
        if (pendingSubtrees.IsEmpty)
        {
            return;
        }
        using (var driveHandle = _pathProvider.GetSyncRootDriveHandle())
        {
            foreach (var pendingId in pendingSubtrees)
            {
                var dirsToScan = new Stack<FileId>();
                // If ScanOneDirectory reports false for the pending directory, nothing beneath it
                // is scanned and its pending mark is not cleared.
                if (!ScanOneDirectory(driveHandle, pendingId, dirsToScan))
                {
                    continue;
                }
                while (dirsToScan.TryPop(out var directoryFileId))
                {
                    ScanOneDirectory(driveHandle, directoryFileId, dirsToScan);
                }
                // The mark is cleared only after every directory beneath it has been scanned.
                lock (_writeGate)
                {
                    _map.BeginEdit();
                    _map.ClearPending(pendingId);
                    Publish(_map.CommitEdit());
                }
            }
        }
    }
    /// <summary>
    /// Takes the lock for one directory at a time, so Refresh and other writers can run between
    /// directories of a long rescan. Each directory's result is published as soon as it is scanned.
    /// </summary>
    private bool ScanOneDirectory(SafeHandleReference driveHandleReference, FileId directoryFileId, Stack<FileId> dirsToScan)
    {
        lock (_writeGate)
        {
            _map.BeginEdit();
            var scanned = ScanDirectory(driveHandleReference, directoryFileId, dirsToScan);
            Publish(_map.CommitEdit());
            return scanned;
        }
    }
    // A directory that still exists but can no longer be enumerated keeps its slot and pending mark;
    // truly gone ones are dropped by their journal rows instead. Returns whether the caller should move on.
    private bool MarkUnreadableDirectory(FileId directoryFileId, int errorCode)
    {
        // Not-found and invalid-parameter codes count as a directory that is gone, so nothing is
        // marked or logged and false is returned.
        if (NativeExceptions.IsWin32Error(errorCode, Windows.Win32.Foundation.WIN32_ERROR.ERROR_FILE_NOT_FOUND) ||
            NativeExceptions.IsWin32Error(errorCode, Windows.Win32.Foundation.WIN32_ERROR.ERROR_PATH_NOT_FOUND) ||
            NativeExceptions.IsWin32Error(errorCode, Windows.Win32.Foundation.WIN32_ERROR.ERROR_INVALID_PARAMETER))
        {
            return false;
        }
        // * Our pending marks try again on the next pass; someone else's leave a gap flag that asks for a rebuild
        _logger.Log(_map.IsPending(directoryFileId) ? LogLevel.Debug : LogLevel.Warning,
                    "Could not enumerate directory FileId `{FileId}`, error {ErrorCode}; its subtree is missing from the FileId map",
                    directoryFileId,
                    errorCode);
        // The debug level above applies only to a directory that is already pending, so a repeated
        // failure does not warn on every pass; either way the directory is marked again with
        // EnumerationFailed.
        _map.MarkPending(directoryFileId, FileIdCacheGaps.EnumerationFailed);
        return true;
    }
    /// <summary>
    /// Pure check of a saved cursor against the journal's current data. The order matters: an id
    /// change must win over USN comparisons, which mean nothing across journals. Example: known id
    /// 7, cursor 500, journal id 7 and first USN 600 give (false, JournalOverrun), since USN 500 is
    /// below the first one the journal still holds.
    /// </summary>
    internal static (bool usable, FileIdCacheGaps gap) CheckCursor(ulong knownJournalId, Usn cursor, ulong journalId, Usn firstUsn, Usn maximumUsn)
    {
        if (journalId == 0)
        {
            return (false, FileIdCacheGaps.NotTrackingChanges);
        }
        // A known id of 0 means no journal has been adopted yet, so any id passes here.
        if (knownJournalId != 0 && journalId != knownJournalId)
        {
            return (false, FileIdCacheGaps.JournalReset);
        }
        if (cursor < firstUsn)
        {
            return (false, FileIdCacheGaps.JournalOverrun);
        }
        // A cursor past the journal's maximum USN is reported as a reset, the same as an id
        // change.
        if (cursor > maximumUsn)
        {
            return (false, FileIdCacheGaps.JournalReset);
        }
        return (true, FileIdCacheGaps.None);
    }
    private bool TryAdmitCursor(JournalData data)
    {
        var (usable, gap) = CheckCursor(_journalId, _lastProcessedUsn, data.ID, data.FirstUSN, data.MaximumUSN);
        if (usable)
        {
            return true;
        }
        // The gap is recorded before the cursor moves, so the view that Refresh commits carries
        // it.
        _map.AddStickyGap(gap);
        _logger.LogWarning("FileId map cannot read the USN journal from its cursor: `{Gap}`", gap);
        if (gap != FileIdCacheGaps.NotTrackingChanges)
        {
            // * Adopt a reset journal now, or every pass refuses it all over again
            _journalId = data.ID;
            // Jumping to NextUSN passes over the unreadable stretch; the changes in it are covered
            // only by the gap flag.
            _lastProcessedUsn = data.NextUSN;
            _skipSeen = false;
        }
        // * NotTrackingChanges adopts nothing
        return false;
    }
    private void ReadEntries(ChangeJournalAccess journalAccess)
    {
        // Reads every change reason from the cursor, with a one-minute limit passed to GetEntries.
        var entries = journalAccess.GetEntries(_lastProcessedUsn, ChangeReason.All, false, TimeSpan.FromMinutes(1));
        if (_skipSeen)
        {
            // * Reading from the last processed USN returns that entry again
            entries = entries.Skip(1);
        }
        // Only version 2 or 3 records are applied; other records are passed over without moving
        // the cursor. Example: after applying USN 1000 the cursor is 1000 with _skipSeen set, so
        // the next read starts at 1000 and drops that first entry.
        foreach (var entry in entries.OfType<ChangeJournalEntryVersion2or3>())
        {
            // The cursor moves with each entry, so a read that stops partway still leaves it at
            // the last entry taken.
            _lastProcessedUsn = entry.UniqueSequenceNumber;
            _skipSeen = true;
            _map.Apply(entry.ReferenceNumber,
                       entry.ParentReferenceNumber,
                       entry.Reason,
                       entry.Attributes.HasFlag(FileAttributes.Directory));
        }
    }
    private void Publish(FileIdCacheView view)
    {
        Volatile.Write(ref _current, view);
    }
}
