using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.SyncEngine;

/// <inheritdoc cref="IUnsyncableFileRegistry" />
internal sealed class UnsyncableFileRegistry : IUnsyncableFileRegistry, IUnsyncableFileTracker
{
    /// <summary>
    /// A directory listing stops after one entry past the cap, so a huge folder costs no more than
    /// a thousand and one entries.
    /// </summary>
    private const int ChildrenCountCap = 1000;

    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<UnsyncableFileRegistry> _logger;

    private readonly ObservableDictionary<FileId, UnsyncableFile> _files = new();
    private readonly Subject<FileId> _resolved = new();

    public UnsyncableFileRegistry(
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApiV4 cloudFilterApi,
        IPathHashConverter pathHashConverter,
        TimeProvider timeProvider,
        ILogger<UnsyncableFileRegistry> logger)
    {
        _pathProvider = pathProvider;
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _pathHashConverter = pathHashConverter;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    public IReadOnlyObservableDictionary<FileId, UnsyncableFile> Files => _files;

    public Observable<FileId> Resolved => _resolved;

    public void Report(FileId fileId, UnsyncableReason reason)
    {
        // A report with a different reason replaces the entry and gives it a new timestamp, while
        // the same reason keeps the first timestamp.
        if (_files.TryGetValue(fileId, out var existing) && existing.Reason == reason)
        {
            // Already reported with the same reason. Reassigning the same value
            // would broadcast another CollectionChanged.Replace.
            return;
        }

        // The description is built before the entry is stored, so the file is read from disk only
        // when the entry is new or its reason changes.
        var (path, detail) = Describe(fileId);
        _files[fileId] = new UnsyncableFile(fileId, reason, _timeProvider.GetUtcNow(), detail);
        // Every entry is an upload that will not happen, so it is logged at
        // Information with its reason and the running count for that reason.
        _logger.LogInformation(
            "Unsyncable file reported: `{FileId}` reason={Reason} `{Path}` {Diagnostics}, {Count} unsyncable for this reason",
            fileId, reason, path, detail, CountWithReason(reason));
    }

    /// <summary>
    /// How many entries carry this reason once the one just reported is counted.
    /// </summary>
    private int CountWithReason(UnsyncableReason reason)
    {
        var count = 0;
        // This is a linear pass on every new report, so each report costs time in proportion to
        // the registry size.
        foreach (var entry in _files)
        {
            if (entry.Value.Reason == reason)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Says what the entry is. Diagnostic only — I/O and access failures are tolerated
    /// and described instead, because an unreadable entry is sometimes the very thing
    /// being reported.
    /// </summary>
    /// <returns>The hashed path and what the entry is and whether it binds a node, or
    /// &quot;unknown&quot; and &quot;unreadable&quot;.</returns>
    private (string Path, string Diagnostics) Describe(FileId fileId)
    {
        try
        {
            // Opened without following the reparse point.
            using var handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.FileReadAttributes,
                FileShare.ReadWrite | FileShare.Delete,
                throwOnError: false,
                openReparsePoint: true);

            // A failed open comes back as an invalid handle and not as an exception, because
            // throwOnError is false.
            if (handle.IsInvalid)
            {
                return ("unknown", "unreadable");
            }

            var path = _fileOperationWrapper.GetFilePathByHandle(handle);

            var identity = _cloudFilterApi.TryGetBasicPlaceholderInfo(handle);
            var bound = identity is not null
                ? $"identity J={identity.FileIdentity.JournalId} N={identity.FileIdentity.NodeId}"
                : "no identity";

            // Only the hashed path leaves this method, so the log never holds a raw path.
            var hashed = _pathHashConverter.GetHashedPath(path.ToString());
            var rest = _fileOperationWrapper.GetAttributes(handle).HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY)
                ? "directory of " + CountChildren(path) + " children, " + bound
                : $"file of {_fileOperationWrapper.GetFileSize(handle)} bytes, {bound}";
            return (hashed, rest);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return ("unknown", "unreadable");
        }
    }

    /// <remarks>
    /// Stops counting past the cap, so a directory with more than a thousand children
    /// costs no more to describe than one with exactly that many.
    /// </remarks>
    private string CountChildren(LocalPath path)
    {
        try
        {
            var count = _fileOperationWrapper.EnumerateFiles(path)
                .Concat(_fileOperationWrapper.EnumerateDirectories(path))
                .Take(ChildrenCountCap + 1)
                .Count();

            return count > ChildrenCountCap
                ? $"more than {ChildrenCountCap}"
                : count.ToString();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The wording is chosen to read correctly inside "directory of … children".
            return "an unreadable number of";
        }
    }

    public void Clear(FileId fileId)
    {
        if (_files.Remove(fileId))
        {
            _logger.LogInformation("Unsyncable file cleared: `{FileId}`", fileId);
        }
    }

    public void MarkResolved(FileId fileId)
    {
        // Clear runs before the notification, so subscribers see a registry that no longer holds
        // the entry.
        Clear(fileId);
        // The resolved event fires even if the file was never registered.
        _resolved.OnNext(fileId);
    }

    public string? TryResolvePath(FileId fileId)
    {
        try
        {
            // Opened without following the reparse point.
            using var handle = _pathProvider.OpenHandle(
                fileId,
                DesiredAccess.FileReadAttributes,
                FileShare.ReadWrite | FileShare.Delete,
                throwOnError: false,
                openReparsePoint: true);

            if (handle.IsInvalid)
            {
                return null;
            }

            var path = _fileOperationWrapper.GetFilePathByHandle(handle).ToString();
            var root = _pathProvider.GetRootPath();

            // Paths outside the sync root are not resolved.
            var rooted = FileSystemHelper.IsUnderRoot(path, root);

            return rooted ? path : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
