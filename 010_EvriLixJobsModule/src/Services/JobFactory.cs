/*
 * Builds upload, delete, rename, move, locker and download job objects from paths and identifiers.
 * File size and last write time are read through the file operation wrapper, and the sync root
 * comes from the path provider. For jobs that take isFromReconciler, IsInitiatedByUser is its
 * negation, while download jobs are always marked as user initiated.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services;

    public class JobFactory : IJobFactory
    {
        private readonly IFileOperationWrapper _fileOperationWrapper;
        private readonly ISyncRootPathProvider _syncRootPathProvider;

        public JobFactory(IFileOperationWrapper fileOperationWrapper,
            ISyncRootPathProvider syncRootPathProvider)
        {
            _fileOperationWrapper = fileOperationWrapper;
            _syncRootPathProvider = syncRootPathProvider;
        }

        /// <summary>
        /// Only files have their size read from disk, and folders get Size 0. Both branches read
        /// the modification time through GetModTime.
        /// </summary>
        public UploadJob CreateUploadJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler)
        {
            if(isFile)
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

        public DeleteJob CreateDeleteJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler) => new()
        {
            FileId = fileId,
            LockerId = lockerId,
            Path = path,
            IsFile = isFile,
            IsInitiatedByUser = !isFromReconciler
        };

        /// <summary>
        /// Rename and move share one builder and differ only in IsMove.
        /// </summary>
        public RenameJob CreateRenameJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler) => CreateRenameJobImpl(fileId, lockerId, oldPath, newPath, false, isFromReconciler);

        public RenameJob CreateMoveJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler) => CreateRenameJobImpl(fileId, lockerId, oldPath, newPath, true, isFromReconciler);

        public CreateLockerJob CreateLockerCreateJob(string path, Guid lockerId)
        {
            // The locker name is the path relative to the sync root: root C:\Sync and path
            // C:\Sync\Photos give Photos. The locker id is also used as the job's FileId.
            var name = Path.GetRelativePath(_syncRootPathProvider.GetRootPath(), path);
            return new CreateLockerJob
            {
                LockerName = name,
                FileId = lockerId,
                LockerId = lockerId,
                Path = path,
                ModTime = GetModTime(path)
            };
        }

        public DeleteLockerJob CreateLockerDeleteJob(Guid fileId, Guid lockerId, string path) => new()
        {
            Path = path,
            LockerId = lockerId,
            FileId = fileId
        };

        public RenameLockerJob CreateLockerRenameJob(Guid fileId, Guid lockerId, string path) => new()
        {
            FileId = fileId,
            Path = path,
            LockerId = lockerId
        };

        /// <summary>
        /// Size is the current size of the local file at path. The offset, length and callback info
        /// are copied from the request.
        /// </summary>
        public DownloadJob CreateDownloadJob(Guid fileId, Guid lockerId, string path, FileDownloadOperationRequest request) => new()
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

        /// <summary>
        /// IsFile is true only when a file exists at the new path, so a folder or a missing target
        /// gives false. The modification time is also read from the new path.
        /// </summary>
        private RenameJob CreateRenameJobImpl(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isMove, bool isFromReconciler) => new()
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

        /// <summary>
        /// Returns the last write time in Unix seconds. A time before 1970 gives a negative value
        /// and falls back to the current UTC time, and if that is also negative, to 1, so the
        /// result is never negative.
        /// </summary>
        private long GetModTime(string path)
        {
            var lastWriteTime = _fileOperationWrapper.GetLastWriteTime(path).ToUnixTimeSeconds();
        
            if (lastWriteTime >= 0) return lastWriteTime;
            
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            
            if (now >= 0) return now;
            
            return 1;
        }
    }
