/*
 * Builds each job kind from identifiers and paths. CreateRenameJob and CreateMoveJob both return
 * RenameJob. Only upload and delete take an isFile flag. CreateLockerCreateJob takes path before
 * lockerId and no fileId, unlike the others. Download jobs also carry the originating
 * FileDownloadOperationRequest.
 */
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Contracts;

internal interface IJobFactory
{
    UploadJob CreateUploadJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler);
    DeleteJob CreateDeleteJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler);
    RenameJob CreateRenameJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler);
    RenameJob CreateMoveJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler);
    DownloadJob CreateDownloadJob(Guid fileId, Guid lockerId, string path, FileDownloadOperationRequest request);
    CreateLockerJob CreateLockerCreateJob(string path, Guid lockerId);
    DeleteLockerJob CreateLockerDeleteJob(Guid fileId, Guid lockerId, string path);
    RenameLockerJob CreateLockerRenameJob(Guid fileId, Guid lockerId, string path);
}
