/*
 * Declares creation of each job kind from ids, paths and flags. Upload, delete, rename and move
 * jobs take a reconciler flag, while locker jobs take only paths and ids.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface IJobFactory
{
	UploadJob CreateUploadJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler);
	DeleteJob CreateDeleteJob(Guid fileId, Guid lockerId, string path, bool isFile, bool isFromReconciler);
	RenameJob CreateRenameJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler);
	/// <summary>
	/// Moves are built through the same RenameJob type as renames, differing only by method.
	/// </summary>
	RenameJob CreateMoveJob(Guid fileId, Guid lockerId, string oldPath, string newPath, bool isFromReconciler);
	DownloadJob CreateDownloadJob(Guid fileId, Guid lockerId, string path, FileDownloadOperationRequest request);
	CreateLockerJob CreateLockerCreateJob(string path, Guid lockerId);
	DeleteLockerJob CreateLockerDeleteJob(Guid fileId, Guid lockerId, string path);
	RenameLockerJob CreateLockerRenameJob(Guid fileId, Guid lockerId, string path);
}
