/*
 * Wraps another IFileOperationWrapper and adds logging around the calls that change files.
 * Queries, hashing, handle opening and locking pass straight through. Create, move, delete, write
 * and directory creation write an informational log with hashed paths and record an own-operation
 * entry with the item's file id in the activity log. When the id is looked up depends on the
 * operation: moves, deletes and writes read it before the target call, while the two create
 * methods read it after. Reads are logged but never reach the activity log.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Constants;
using EvriLix.Shared.Core.Attributes;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using SafeHandle = System.Runtime.InteropServices.SafeHandle;

namespace EvriLix.Shared.Services.Wrappers.IO;

[ExcludeFromCodeCoverage]
[ExcludeFromCallstackInBugsnag]
public class FileOperationLogger : IFileOperationWrapper
{
    /// <summary>
    /// Every call ends up here; this class does no file I/O of its own, it only adds id lookups and
    /// logging around these calls.
    /// </summary>
    private readonly IFileOperationWrapper _target;
    /// <summary>
    /// Each path written to _logger goes through GetHashedPath first, so log lines carry hashed
    /// paths, not raw ones.
    /// </summary>
    private readonly IPathHashConverter _pathConverter;

    private readonly ILogger<FileOperationLogger> _logger;
    /// <summary>
    /// Receives one LogOwnOp entry per mutating call, tagged with the operation kind and the
    /// affected item's file id.
    /// </summary>
    private readonly IActivityLog _activityLog;

    public FileOperationLogger(
        IFileOperationWrapper target,
        IPathHashConverter pathConverter,
        IActivityLog activityLog,
        ILogger<FileOperationLogger> logger)
    {
        _pathConverter = pathConverter;
        _target = target;
        _activityLog = activityLog;
        _logger = logger;
    }

    public FileAttributesEx GetAttributes(string path)
    {
        return _target.GetAttributes(path);
    }

    public FileAttributesEx GetAttributes(SafeHandle handle)
    {
        return _target.GetAttributes(handle);
    }

    public bool FileExists(string path)
    {
        return _target.FileExists(path);
    }

    public bool DirectoryExists(string path)
    {
        return _target.DirectoryExists(path);
    }

    public bool ValidItemExists(string path)
    {
        return _target.ValidItemExists(path);
    }

    public Stream OpenRead(string path)
    {
        return _target.OpenRead(path);
    }

    public Stream OpenReadShared(string path)
    {
        return _target.OpenReadShared(path);
    }

    public Stream OpenReadShared(SafeHandle safeHandle)
    {
        return _target.OpenReadShared(safeHandle);
    }

    public SafeHandle OpenReadHandle(string path, FileShare fileShare)
    {
        return _target.OpenReadHandle(path, fileShare);
    }

    public SafeHandle OpenHandle(string path, DesiredAccess access = default, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false)
    {
        return _target.OpenHandle(path, access, fileShare, isAsync);
    }

    public SafeHandle OpenHandle(SafeHandle driveHandle, FileId fileId, DesiredAccess access = default, FileShare fileShare = FileShare.Read | FileShare.Write | FileShare.Delete, bool isAsync = false)
    {
        return _target.OpenHandle(driveHandle, fileId, access, fileShare, isAsync);
    }

    public Stream Create(string path)
    {
        // The file id can only be resolved once the file exists, so the lookup runs after
        // _target.Create returns. If Create throws, the info line is already written but no
        // activity entry is recorded.
        _logger.LogInformation("Creating a file: `{path}`", _pathConverter.GetHashedPath(path));

        var stream = _target.Create(path);

        // Writes to the settings file are left out of the activity log, though the info line above
        // is still written.
        if (!IsFiltered(path))
        {
            _activityLog.LogOwnOp(OwnOpType.Create, TryGetFileId(path));
        }

        return stream;
    }

    public Task<string> GetHashAsync(string path)
    {
        // The overload without a token forwards CancellationToken.None, so the hash cannot be
        // cancelled through this path.
        return _target.GetHashAsync(path, CancellationToken.None);
    }

    public Task<string> GetHashAsync(Stream stream)
    {
        return _target.GetHashAsync(stream, CancellationToken.None);
    }

    public Task<byte[]> GetHashAsync(SafeHandle handle, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(handle, cancellationToken);
    }

    public long GetFileSize(string path)
    {
        return _target.GetFileSize(path);
    }

    public WrappedFileInfo GetFileInfo(string path)
    {
        return _target.GetFileInfo(path);
    }

    public long GetFileSize(SafeHandle handle)
    {
        return _target.GetFileSize(handle);
    }

    public DateTimeOffset GetLastWriteTime(string path)
    {
        return _target.GetLastWriteTime(path);
    }

    public void MoveDir(string path, string destination)
    {
        // The id is read from the source path before the move, because afterwards that path may
        // not resolve. The activity entry is recorded before _target.MoveDir runs, so it exists
        // even if the move fails.
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Moving directory `{path}` to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(path), _pathConverter.GetHashedPath(destination), fileId);

        _activityLog.LogOwnOp(OwnOpType.RenameFolder, fileId);

        _target.MoveDir(path, destination);
    }

    public void Move(string path, string destination)
    {
        // Same order as MoveDir: the id comes from the source path, and the entry is logged before
        // the move is attempted.
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Moving file `{path}` to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(path), _pathConverter.GetHashedPath(destination), fileId);

        _activityLog.LogOwnOp(OwnOpType.RenameFile, fileId);

        _target.Move(path, destination);
    }

    public void Move(SafeHandle handle, string destination)
    {
        // The handle stays valid across the move, but the id is still taken first to match the
        // path overloads. Only the destination is hashed and logged, because no source path is
        // known here.
        var fileId = TryGetFileId(handle);
        _logger.LogInformation("Moving file by handle to `{destination}`, FileId={FileId}", _pathConverter.GetHashedPath(destination), fileId);

        _activityLog.LogOwnOp(OwnOpType.RenameFile, fileId);

        _target.Move(handle, destination);
    }

    public void Delete(string path)
    {
        // Once the file is deleted its id can no longer be looked up, so it must be read first. A
        // failed delete still leaves a Delete entry in the activity log.
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Deleting file `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        _activityLog.LogOwnOp(OwnOpType.Delete, fileId);

        _target.Delete(path);
    }

    public void Delete(SafeHandle handle)
    {
        var fileId = TryGetFileId(handle);
        _logger.LogInformation("Deleting file by handle, FileId={FileId}", fileId);

        _activityLog.LogOwnOp(OwnOpType.Delete, fileId);

        _target.Delete(handle);
    }

    public string GetDeconflictingPath(string path)
    {
        return _target.GetDeconflictingPath(path);
    }

    public IEnumerable<string> EnumerateDirectories(string path)
    {
        return _target.EnumerateDirectories(path);
    }

    public IEnumerable<string> EnumerateFiles(string path)
    {
        return _target.EnumerateFiles(path);
    }

    public bool HasLinkTarget(string path)
    {
        return _target.HasLinkTarget(path);
    }

    public bool HasLinkTarget(SafeHandle handle)
    {
        return _target.HasLinkTarget(handle);
    }

    public bool IsHidden(string path)
    {
        return _target.IsHidden(path);
    }

    public void DeleteDir(string path, bool recursive)
    {
        // Only the directory's own id is recorded. With recursive true, the files and subfolders
        // removed with it get no entries of their own.
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Deleting directory `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        _activityLog.LogOwnOp(OwnOpType.DeleteFolder, fileId);

        _target.DeleteDir(path, recursive);
    }

    public Task<string> GetHashAsync(string path, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(path, cancellationToken);
    }

    public Task<string> GetHashAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        return _target.GetHashAsync(stream, cancellationToken);
    }

    public Task WriteAllBytesAsync(string path, byte[] content, CancellationToken cancellationToken = default)
    {
        // The id is read before writing. When the file does not exist yet, the lookup fails and
        // the default FileId is both logged and recorded.
        var fileId = TryGetFileId(path);
        _logger.LogInformation("Writing data to `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), fileId);

        if (!IsFiltered(path))
        {
            _activityLog.LogOwnOp(OwnOpType.Write, fileId);
        }

        return _target.WriteAllBytesAsync(path, content, cancellationToken);
    }

    public void ClearReadOnlyAttribute(string path)
    {
        _target.ClearReadOnlyAttribute(path);
    }

    public Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default)
    {
        // Reads get an info line only and never an activity entry. The id lookup adds one extra
        // call to _target per read.
        _logger.LogInformation("Reading data from `{path}`, FileId={FileId}", _pathConverter.GetHashedPath(path), TryGetFileId(path));
        return _target.ReadAllBytesAsync(path, cancellationToken);
    }

    public DirectoryInfo CreateDirectory(string path)
    {
        _logger.LogInformation("Creating directory: `{path}`", _pathConverter.GetHashedPath(path));

        // As with Create, the folder must exist before its id resolves. Unlike Create, no
        // settings-path filter applies here.
        var result = _target.CreateDirectory(path);

        _activityLog.LogOwnOp(OwnOpType.CreateFolder, TryGetFileId(path));

        return result;
    }

    public UsnRecord GetUsn(SafeHandle handle)
    {
        return _target.GetUsn(handle);
    }

    public bool TryGetUsn(string path, out UsnRecord usnRecord)
    {
        return _target.TryGetUsn(path, out usnRecord);
    }

    public string GetFilePathByHandle(SafeHandle handle)
    {
        return _target.GetFilePathByHandle(handle);
    }

    public FileId GetFileId(SafeHandle handle)
    {
        return _target.GetFileId(handle);
    }

    public FileId GetFileId(string path)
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

    public IDisposable LockExclusive(SafeHandle fileHandle)
    {
        // The single-argument overload forwards keepOpen as false.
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
    /// Suffix match, ordinal and case-insensitive, so a path ending in the settings constant in any
    /// letter case counts as filtered. Only Create and WriteAllBytesAsync consult this check.
    /// </summary>
    private static bool IsFiltered(string path)
    {
        return path.EndsWith(AppSettingsConstants.APPS_SETTINGS_PATH, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Any exception from the lookup is swallowed and the default FileId is returned. A missing
    /// file or a denied access therefore yields default in the logs and activity entries instead of
    /// failing the operation.
    /// </summary>
    private FileId TryGetFileId(string path)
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

    private FileId TryGetFileId(SafeHandle handle)
    {
        // Same swallow-and-default rule as the path overload, applied to handle-based moves and
        // deletes.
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
