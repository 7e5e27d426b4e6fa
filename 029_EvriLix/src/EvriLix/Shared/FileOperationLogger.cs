/*
 * Decorates another IFileOperationWrapper: every public member ends in a call to the wrapped
 * target, and read-only queries pass through untouched. Each call that changes the file system
 * first writes an information log line, with paths passed through the hash converter. It also
 * records an OwnOpType entry with the item's FileId in the activity log. The ID is read before
 * moves, deletes and writes, while the source still resolves, and after creates, once the item
 * exists. Lookups go through TryGetFileId, so a failed lookup logs a default FileId instead of
 * stopping the operation.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

[ExcludeFromCodeCoverage]
[ExcludeFromCallstackInBugsnag]
public class FileOperationLogger : IFileOperationWrapper
{
    /// <summary>
    /// The implementation that does the real work; this class adds logging around it and never
    /// replaces its result.
    /// </summary>
    private readonly IFileOperationWrapper _target;
    /// <summary>
    /// Turns each LocalPath into the GetHashedPath form used in log messages, so no log line here
    /// takes a raw path.
    /// </summary>
    private readonly IPathHashConverter _pathConverter;
    private readonly ILogger<FileOperationLogger> _logger;
    /// <summary>
    /// Receives the OwnOpType records for operations this class performs.
    /// </summary>
    private readonly IActivityLog _activityLog;

    public FileOperationLogger(IFileOperationWrapper target, IPathHashConverter pathConverter, IActivityLog activityLog, ILogger<FileOperationLogger> logger)
    {
        _pathConverter = pathConverter;
        _target = target;
        _activityLog = activityLog;
        _logger = logger;
    }

    public FileAttributesEx GetAttributes(LocalPath path)
    {
        return _target.GetAttributes(path);
    }

    public FileAttributesEx GetAttributes(SafeHandle handle)
    {
        return _target.GetAttributes(handle);
    }

    public bool FileExists(LocalPath path)
    {
        return _target.FileExists(path);
    }

    public bool DirectoryExists(LocalPath path)
    {
        return _target.DirectoryExists(path);
    }

    public bool ValidItemExists(LocalPath path)
    {
        return _target.ValidItemExists(path);
    }

    public Stream OpenRead(LocalPath path)
    {
        return _target.OpenRead(path);
    }

    public Stream OpenReadShared(LocalPath path)
    {
        return _target.OpenReadShared(path);
    }

    public Stream OpenReadShared(SafeHandle safeHandle)
    {
        return _target.OpenReadShared(safeHandle);
    }

    public SafeHandle OpenReadHandle(LocalPath path, FileShare fileShare)
    {
        return _target.OpenReadHandle(path, fileShare);
    }

    public SafeHandle OpenHandle(LocalPath path, DesiredAccess access = default, FileShare fileShare = FileShare.ReadWrite | FileShare.Delete, bool isAsync = false)
    {
        return _target.OpenHandle(path, access, fileShare, isAsync);
    }

    public SafeHandle OpenHandle(SafeHandle driveHandle, FileId fileId, DesiredAccess access = default, FileShare fileShare = FileShare.ReadWrite | FileShare.Delete, bool isAsync = false)
    {
        return _target.OpenHandle(driveHandle, fileId, access, fileShare, isAsync);
    }

    public SafeHandle TryOpenHandle(SafeHandle driveHandle, FileId fileId, out int win32Error)
    {
        return _target.TryOpenHandle(driveHandle, fileId, out win32Error);
    }

    public FileAttributeTag GetAttributeTag(SafeHandle handle)
    {
        return _target.GetAttributeTag(handle);
    }

    /// <summary>
    /// The FileId is read only after the target has created the file, because before the call the
    /// path may not resolve to anything.
    /// </summary>
    public Stream Create(LocalPath path)
    {
        _logger.LogInformation("Creating a file: `{path}`", _pathConverter.GetHashedPath(path));
        var stream = _target.Create(path);

        // Paths ending in the app settings path skip the activity record, but the information log
        // above is still written.
        if (!IsFiltered(path))
        {
            _activityLog.LogOwnOp(OwnOpType.Create, TryGetFileId(path));
        }

        return stream;
    }

    /// <summary>
    /// This overload has no token and forwards default, so the hash cannot be cancelled through it.
    /// </summary>
    public Task<string> GetHashAsync(Stream stream)
    {
        return _target.GetHashAsync(stream, default);
    }

    public Task<byte[]> GetHashAsync(SafeHandle handle, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(handle, cancellationToken);
    }

    public long GetFileSize(LocalPath path)
    {
        return _target.GetFileSize(path);
    }

    public WrappedFileInfo GetFileInfo(LocalPath path)
    {
        return _target.GetFileInfo(path);
    }

    public long GetFileSize(SafeHandle handle)
    {
        return _target.GetFileSize(handle);
    }

    public DateTimeOffset GetLastWriteTime(LocalPath path)
    {
        return _target.GetLastWriteTime(path);
    }

    /// <summary>
    /// The ID is taken before the move because afterwards the source path no longer names the
    /// directory.
    /// </summary>
    public void MoveDir(LocalPath path, LocalPath destination)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Moving directory `{path}` to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(path), _pathConverter.GetHashedPath(destination), fileId);

        // The activity entry is written before the target call, so it stays recorded even if the
        // move throws.
        _activityLog.LogOwnOp(OwnOpType.MoveDir, fileId);
        _target.MoveDir(path, destination);
    }

    public void Move(LocalPath path, LocalPath destination)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Moving file `{path}` to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(path), _pathConverter.GetHashedPath(destination), fileId);

        _activityLog.LogOwnOp(OwnOpType.Move, fileId);
        _target.Move(path, destination);
    }

    /// <summary>
    /// Same order as the path overload, but the ID comes from the handle, which still refers to the
    /// file after the move.
    /// </summary>
    public void Move(SafeHandle handle, LocalPath destination)
    {
        var fileId = TryGetFileId(handle);
        _logger.LogInformation("Moving file by handle to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(destination), fileId);

        _activityLog.LogOwnOp(OwnOpType.Move, fileId);
        _target.Move(handle, destination);
    }

    public void Delete(LocalPath path)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Deleting file `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        _activityLog.LogOwnOp(OwnOpType.Delete, fileId);
        _target.Delete(path);
    }

    /// <summary>
    /// Handle-based delete: the ID is read from the handle before the target removes the file.
    /// </summary>
    public void Delete(SafeHandle handle)
    {
        var fileId = TryGetFileId(handle);
        _logger.LogInformation("Deleting file by handle, FileId={FileId}", fileId);

        _activityLog.LogOwnOp(OwnOpType.Delete, fileId);
        _target.Delete(handle);
    }

    public LocalPath GetDeconflictingPath(LocalPath path)
    {
        return _target.GetDeconflictingPath(path);
    }

    public IEnumerable<LocalPath> EnumerateDirectories(LocalPath path)
    {
        return _target.EnumerateDirectories(path);
    }

    public IEnumerable<LocalPath> EnumerateFiles(LocalPath path)
    {
        return _target.EnumerateFiles(path);
    }

    public bool HasLinkTarget(LocalPath path)
    {
        return _target.HasLinkTarget(path);
    }

    public bool HasLinkTarget(SafeHandle handle)
    {
        return _target.HasLinkTarget(handle);
    }

    public bool IsHidden(LocalPath path)
    {
        return _target.IsHidden(path);
    }

    /// <summary>
    /// Directory deletion is recorded as OwnOpType.Remove, not Delete, whether or not it is
    /// recursive.
    /// </summary>
    public void DeleteDir(LocalPath path, bool recursive)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Deleting directory `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        _activityLog.LogOwnOp(OwnOpType.Remove, fileId);
        _target.DeleteDir(path, recursive);
    }

    public Task<string> GetHashAsync(LocalPath path, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(path, cancellationToken);
    }

    public Task<string> GetHashAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(stream, cancellationToken);
    }

    /// <summary>
    /// The ID is read before writing, so for a file that does not exist yet the lookup fails and a
    /// default FileId is logged and recorded.
    /// </summary>
    public Task WriteAllBytesAsync(LocalPath path, byte[] content, CancellationToken cancellationToken = default)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Writing data to `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        if (!IsFiltered(path))
        {
            _activityLog.LogOwnOp(OwnOpType.Write, fileId);
        }

        return _target.WriteAllBytesAsync(path, content, cancellationToken);
    }

    /// <summary>
    /// Follows the same order and filtering as WriteAllBytesAsync, and differs only in the target
    /// method it calls.
    /// </summary>
    public Task WriteAllBytesDurablyAsync(LocalPath path, byte[] content, CancellationToken cancellationToken = default)
    {
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Writing data durably to `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        if (!IsFiltered(path))
        {
            _activityLog.LogOwnOp(OwnOpType.Write, fileId);
        }

        return _target.WriteAllBytesDurablyAsync(path, content, cancellationToken);
    }

    public void ClearReadOnlyAttribute(LocalPath path)
    {
        _target.ClearReadOnlyAttribute(path);
    }

    /// <summary>
    /// Reads are logged but produce no activity entry.
    /// </summary>
    public Task<byte[]> ReadAllBytesAsync(LocalPath path, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Reading data from `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), TryGetFileId(path));

        return _target.ReadAllBytesAsync(path, cancellationToken);
    }

    /// <summary>
    /// Unlike Create, there is no IsFiltered check, so every created directory gets an activity
    /// entry once the target has made it.
    /// </summary>
    public DirectoryInfo CreateDirectory(LocalPath path)
    {
        _logger.LogInformation("Creating directory: `{path}`", _pathConverter.GetHashedPath(path));

        var info = _target.CreateDirectory(path);
        _activityLog.LogOwnOp(OwnOpType.CreateDir, TryGetFileId(path));
        return info;
    }

    public UsnRecord GetUsn(SafeHandle handle)
    {
        return _target.GetUsn(handle);
    }

    public bool TryGetUsn(LocalPath path, out UsnRecord usnRecord)
    {
        return _target.TryGetUsn(path, out usnRecord);
    }

    public LocalPath GetFilePathByHandle(SafeHandle handle)
    {
        return _target.GetFilePathByHandle(handle);
    }

    public FileId GetFileId(SafeHandle handle)
    {
        return _target.GetFileId(handle);
    }

    public FileId GetFileId(LocalPath path)
    {
        return _target.GetFileId(path);
    }

    public FileHandleInfo GetHandleInfo(SafeHandle handle)
    {
        return _target.GetHandleInfo(handle);
    }

    public ulong GetCurrentJournalId(SafeHandleReference driveHandleReference)
    {
        return _target.GetCurrentJournalId(driveHandleReference);
    }

    /// <summary>
    /// Passes keepOpen as false to the two-argument overload of the target.
    /// </summary>
    public IDisposable LockExclusive(SafeHandle fileHandle)
    {
        return _target.LockExclusive(fileHandle, false);
    }

    public IDisposable LockExclusive(SafeHandle fileHandle, bool keepOpen)
    {
        return _target.LockExclusive(fileHandle, keepOpen);
    }

    public IDisposable LockExclusive(Stream stream, bool keepOpen = false)
    {
        return _target.LockExclusive(stream, keepOpen);
    }

    /// <summary>
    /// A case-insensitive suffix test on the full path text; any path whose string ends with the
    /// settings constant, in any letter case, counts as filtered.
    /// </summary>
    private static bool IsFiltered(LocalPath path)
    {
        return path.ToString().EndsWith(AppSettingsConstants.APPS_SETTINGS_PATH, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Swallows every exception from the target and returns default, so logging never stops the
    /// file operation it describes.
    /// </summary>
    private FileId TryGetFileId(LocalPath path)
    {
        try
        {
            return _target.GetFileId(path);
        }
        catch
        {
            return default;
        }
    }

    /// <summary>
    /// Handle variant of the lookup above, with the same catch-all fallback to a default FileId.
    /// </summary>
    private FileId TryGetFileId(SafeHandle handle)
    {
        try
        {
            return _target.GetFileId(handle);
        }
        catch
        {
            return default;
        }
    }
}
