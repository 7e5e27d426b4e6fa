/*
 * Produces the rows of a sync-action list from two registries: files that cannot be synced, and
 * deletes blocked by another file. Any change to either registry triggers a full rebuild from
 * snapshots of both, after a 100 ms throttle on the default time provider. Each rebuild compares
 * the snapshots with the ids already reported and raises one warning for ids seen for the first
 * time. A file is therefore reported once while it stays in its registry, and again if it leaves
 * and comes back.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using ObservableCollections;
using R3;

namespace EvriLix.UI;

public sealed class SyncActionRowsSource : ISyncActionRowsSource
{
    /// <summary>
    /// At most this many rows are built per rebuild, shared by blocked-delete rows and unsyncable
    /// rows. Entries past the cap are still counted for reporting.
    /// </summary>
    private const int DisplayCap = 10;
    /// <summary>
    /// Only this many new unsyncable files are detailed in a warning, but the counts and reasons
    /// cover all of them.
    /// </summary>
    private const int ReportedItemDetailCap = 20;

    private static readonly TimeSpan RebuildThrottle = TimeSpan.FromMilliseconds(100);

    private readonly IUnsyncableFileRegistry _registry;
    private readonly IBlockedDeleteRegistry _blockedDeleteRegistry;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IFileLockInspector _fileLockInspector;
    private readonly IProcessStartService _processStartService;
    private readonly ILogger<SyncActionItemViewModel> _itemLogger;
    private readonly IExceptionHandler<SyncActionRowsSource> _exceptionHandler;
    private readonly IExceptionHandler<SyncActionItemViewModel> _itemExceptionHandler;
    private readonly HashSet<FileId> _reportedUnsyncable = new();
    private readonly HashSet<FileId> _reportedBlocked = new();

    public SyncActionRowsSource(
        IUnsyncableFileRegistry registry,
        IBlockedDeleteRegistry blockedDeleteRegistry,
        ISyncRootPathProvider syncRootPathProvider,
        IFileOperationWrapper fileOperationWrapper,
        IFileLockInspector fileLockInspector,
        ITimeProvidersSource timeProvidersSource,
        IProcessStartService processStartService,
        ILogger<SyncActionItemViewModel> itemLogger,
        IExceptionHandler<SyncActionRowsSource> exceptionHandler,
        IExceptionHandler<SyncActionItemViewModel> itemExceptionHandler)
    {
        _registry = registry;
        _blockedDeleteRegistry = blockedDeleteRegistry;
        _syncRootPathProvider = syncRootPathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _fileLockInspector = fileLockInspector;
        _processStartService = processStartService;
        _itemLogger = itemLogger;
        _exceptionHandler = exceptionHandler;
        _itemExceptionHandler = itemExceptionHandler;

        // ThrottleLast emits only the last change in each 100 ms window, so a burst of updates
        // causes one rebuild. Event payloads are dropped because every rebuild reads the
        // registries directly.
        Rows = Observable.Merge(
                _registry.Files.ObserveChanged().Select(_ => Unit.Default),
                _blockedDeleteRegistry.Blocked.ObserveChanged().Select(_ => Unit.Default))
            .ObserveOn(timeProvidersSource.Default)
            .ThrottleLast(RebuildThrottle, timeProvidersSource.Default)
            .Select(_ => BuildRows());
    }

    public Observable<IReadOnlyList<BaseViewModel>> Rows { get; }

    private IReadOnlyList<BaseViewModel> BuildRows()
    {
        // Arrays are taken first so the row loops and the pruning below all see the same set of
        // entries.
        KeyValuePair<FileId, BlockedDelete>[] blockedSnapshot = _blockedDeleteRegistry.Blocked.ToArray();
        KeyValuePair<FileId, UnsyncableFile>[] unsyncableSnapshot = _registry.Files.ToArray();

        List<BaseViewModel> rows = new();
        int newBlockedCount = 0;
        int newUnsyncableCount = 0;
        List<UnsyncableFile>? newUnsyncableFiles = null;

        // Blocked deletes fill the rows first, in case-insensitive name order. With 12 blocked
        // entries, the first 10 are shown and no unsyncable rows appear, but all 12 are still
        // checked for reporting.
        foreach (KeyValuePair<FileId, BlockedDelete> entry in blockedSnapshot.OrderBy(entry => entry.Value.Name, StringComparer.OrdinalIgnoreCase))
        {
            if (rows.Count < DisplayCap)
            {
                rows.Add(CreateBlockedDeleteRow(entry.Value));
            }

            if (_reportedBlocked.Add(entry.Key))
            {
                newBlockedCount++;
            }
        }

        // Unsyncable files follow, most recently detected first. A file whose path no longer
        // resolves yields no row and leaves its slot for the next file.
        foreach (KeyValuePair<FileId, UnsyncableFile> entry in unsyncableSnapshot.OrderByDescending(entry => entry.Value.DetectedAt))
        {
            if (rows.Count < DisplayCap)
            {
                SyncActionItemViewModel? row = CreateUnsyncableRow(entry.Key, entry.Value);
                if (row != null)
                {
                    rows.Add(row);
                }
            }

            if (_reportedUnsyncable.Add(entry.Key))
            {
                newUnsyncableCount++;
                (newUnsyncableFiles ??= new List<UnsyncableFile>()).Add(entry.Value);
            }
        }

        // Dropping ids that are absent from the snapshots lets an entry that is removed and later
        // re-added count as new again.
        _reportedBlocked.IntersectWith(blockedSnapshot.Select(kv => kv.Key));
        _reportedUnsyncable.IntersectWith(unsyncableSnapshot.Select(kv => kv.Key));

        ReportCreated(newUnsyncableCount, newBlockedCount, newUnsyncableFiles);

        return rows;
    }

    private void ReportCreated(int newUnsyncable, int newBlocked, List<UnsyncableFile>? newFiles)
    {
        if (newBlocked == 0 && newUnsyncable == 0)
        {
            return;
        }

        // Reasons and item details come only from unsyncable files; blocked deletes contribute
        // just their count.
        string reasons = newFiles == null ? string.Empty : string.Join(", ", newFiles.Select(file => file.Reason).Distinct());
        string items = newFiles == null ? string.Empty : string.Join("; ", newFiles.Take(ReportedItemDetailCap).Select(file => $"`{file.FileId}` {file.Reason} {file.Diagnostics}"));
        _exceptionHandler.HandleAsWarning(new SyncActionCreatedException(newUnsyncable, newBlocked, reasons, items, ProcessUptime()));
    }

    private static TimeSpan ProcessUptime()
    {
        DateTime startUtc;
        using (Process process = Process.GetCurrentProcess())
        {
            startUtc = process.StartTime.ToUniversalTime();
        }

        TimeSpan uptime = DateTime.UtcNow - startUtc;
        // The result is clamped at zero, so a clock change that puts now before the recorded start
        // cannot yield a negative uptime.
        return uptime < TimeSpan.Zero ? TimeSpan.Zero : uptime;
    }

    private BlockedDeleteItemViewModel CreateBlockedDeleteRow(BlockedDelete blocked)
    {
        return new BlockedDeleteItemViewModel(blocked.Name, BuildBlockedDeleteReason(blocked));
    }

    /// <summary>
    /// Opens the blocker file by id to get its name and, if a lock holder is found, the name of the
    /// first holding process. It returns null, leaving the row without a reason, when the handle is
    /// invalid, the name is empty, or an I/O or access error occurs. Other exceptions are not
    /// caught.
    /// </summary>
    private string? BuildBlockedDeleteReason(BlockedDelete blocked)
    {
        try
        {
            using SafeHandle handle = _syncRootPathProvider.OpenHandle(
                blocked.BlockerFileId,
                DesiredAccess.Delete,
                FileShare.ReadWrite | FileShare.Delete);

            if (handle.IsInvalid)
            {
                return null;
            }

            LocalPath path = _fileOperationWrapper.GetFilePathByHandle(handle);
            string label = path.Name;
            if (string.IsNullOrEmpty(label))
            {
                return null;
            }

            IReadOnlyList<FileLockHolder> holders = _fileLockInspector.GetProcessesHoldingFile(handle);
            FileLockHolder? primary = holders.FirstOrDefault();

            return primary is not null
                ? string.Format(Translations.SyncActionBlockedDeleteReasonOpenedInFormat, label, primary.ProcessName)
                : string.Format(Translations.SyncActionBlockedDeleteReasonGenericFormat, label);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private SyncActionItemViewModel? CreateUnsyncableRow(FileId fileId, UnsyncableFile file)
    {
        string? resolvedPath = _registry.TryResolvePath(fileId);
        if (resolvedPath == null)
        {
            return null;
        }

        // The path resolved here is used for display. The lambda lets the item look the path up
        // again by id when it later needs the current one.
        return new SyncActionItemViewModel(
            resolvedPath,
            () => _registry.TryResolvePath(fileId),
            fileId,
            file.Reason,
            file.DetectedAt,
            _syncRootPathProvider,
            _fileOperationWrapper,
            _processStartService,
            _itemLogger,
            _itemExceptionHandler);
    }
}
