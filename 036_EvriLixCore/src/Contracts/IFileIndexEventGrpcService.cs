/*
 * Declares three broadcasts about a path in a locker, each returning a Result. The first sends
 * incremental index changes with the locker's total size. The second sends a full reset with the
 * complete file list and size. The third sends per-file status changes.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.FileIndex;

namespace EvriLix.Core.Contracts
{
    public interface IFileIndexEventGrpcService
    {
        Task<Result> BroadcastPathContentsChangeEvent(Guid lockerId, string path, FileIndexChanges changedFiles,
            long totalLockerSize);

        Task<Result> BroadcastPathContentsResetEvent(Guid lockerId, string path, IndexFile[] files,
            long totalLockerSize);

        Task<Result> BroadcastFileStatusChangeEvent(Guid lockerId, string path, FileStatusChange[] changes);
    }
}
