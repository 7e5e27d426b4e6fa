/*
 * Builds job objects from ids and paths, reading file size and last write time through the file
 * operation wrapper. The isFromReconciler flag is inverted into IsInitiatedByUser, and timestamps
 * are Unix seconds from GetModTime.
 */
using Melranex.SecureData;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

public class JobFactory : IJobFactory
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ISyncRootPathProvider _syncRootPathProvider;

    public JobFactory(IFileOperationWrapper fileOperationWrapper, ISyncRootPathProvider syncRootPathProvider)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _syncRootPathProvider = syncRootPathProvider;
    }

    /// <summary>
    /// Both branches set the same fields; only a file gets its size from the wrapper, anything else
    /// is recorded with size 0.
    /// </summary>
    public UploadJob CreateUploadJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler)
    {
        if (isFile)
        {
            return new UploadJob
            {
                ModTime = GetModTime(path),
                IsFile = isFile,
                Size = _fileOperationWrapper.GetFileSize(path),
                FileId = fileId,
                LockerId = lockerId,
                Path = path,
                IsInitiatedByUser = !isFromReconciler
            };
        }

        return new UploadJob
        {
            ModTime = GetModTime(path),
            IsFile = isFile,
            Size = 0,
            FileId = fileId,
            LockerId = lockerId,
            Path = path,
            IsInitiatedByUser = !isFromReconciler
        };
    }

    public DeleteJob CreateDeleteJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler)
    {
        return new DeleteJob { FileId = fileId, LockerId = lockerId, Path = path, IsFile = isFile, IsInitiatedByUser = !isFromReconciler };
    }

    public RenameJob CreateRenameJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler)
    {
        return CreateRenameJobImpl(fileId, lockerId, oldPath, newPath, isMove: false, isFromReconciler);
    }

    public RenameJob CreateMoveJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler)
    {
        return CreateRenameJobImpl(fileId, lockerId, oldPath, newPath, isMove: true, isFromReconciler);
    }

    public CreateLockerJob CreateLockerCreateJob(string path, Guid lockerId)
    {
        // The locker name is the path relative to the sync root: root C:\Sync and path
        // C:\Sync\Team give "Team".
        var lockerName = System.IO.Path.GetRelativePath(_syncRootPathProvider.GetRootPath().ToString(), path);

        // FileId and LockerId both carry lockerId.
        return new CreateLockerJob
        {
            LockerName = lockerName,
            FileId = lockerId,
            LockerId = lockerId,
            Path = path,
            ModTime = GetModTime(path)
        };
    }

    public DeleteLockerJob CreateLockerDeleteJob(Guid fileId, Guid lockerId, string path)
    {
        // Locker delete and rename jobs carry no modification time and no user-initiated flag.
        return new DeleteLockerJob { Path = path, LockerId = lockerId, FileId = fileId };
    }

    public RenameLockerJob CreateLockerRenameJob(Guid fileId, Guid lockerId, string path)
    {
        return new RenameLockerJob { FileId = fileId, Path = path, LockerId = lockerId };
    }

    /// <summary>
    /// Download jobs are always marked as user-initiated and copy the callback info, offset and
    /// length from the request; Size is read from the file at path.
    /// </summary>
    public DownloadJob CreateDownloadJob(Guid fileId, Guid lockerId, string path, FileDownloadOperationRequest request)
    {
        return new DownloadJob
        {
            Size = _fileOperationWrapper.GetFileSize(path),
            FileId = fileId,
            Path = path,
            LockerId = lockerId,
            CallbackInfo = request.CallbackInfo,
            RequiredFileOffset = request.RequiredFileOffset,
            RequiredLength = request.RequiredLength,
            IsInitiatedByUser = true
        };
    }

    /// <summary>
    /// Rename and move differ only in IsMove. IsFile comes from the wrapper's FileExists check on
    /// the new path, and ModTime is also read from the new path, so neither is taken from the old
    /// path.
    /// </summary>
    private RenameJob CreateRenameJobImpl(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isMove, bool isFromReconciler)
    {
        return new RenameJob
        {
            FileId = fileId,
            IsFile = _fileOperationWrapper.FileExists(newPath),
            LockerId = lockerId,
            Path = newPath,
            OldPath = oldPath,
            IsMove = isMove,
            ModTime = GetModTime(newPath),
            IsInitiatedByUser = !isFromReconciler
        };
    }

    /// <summary>
    /// Never returns a negative value: a write time before the Unix epoch, such as -86400 seconds,
    /// falls back to the current UTC time, and if that is also negative the result is 1.
    /// </summary>
    private long GetModTime(string path)
    {
        var unixModTime = _fileOperationWrapper.GetLastWriteTime(path).ToUnixTimeSeconds();
        if (unixModTime >= 0)
        {
            return unixModTime;
        }

        var unixTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (unixTime >= 0)
        {
            return unixTime;
        }

        return 1;
    }
}
