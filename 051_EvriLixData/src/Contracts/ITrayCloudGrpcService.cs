/*
 * Asynchronous contract for cloud work on a locker, identified by its Guid. It covers queueing a
 * sync, a read-only revert or a checksum fix, onloading or offloading given files, listing
 * offloaded items, renaming, and starting a quota fetch.
 */
using EvriLix.Data.Models.Cloud;
using System;
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    public interface ITrayCloudGrpcService
    {
        Task QueueLockerSync(Guid lockerId);
        Task QueueReadOnlyLockerRevert(Guid lockerId, SimplifiedNLCloudFile[] files);
        Task GetOffloadedItems(Guid lockerId);
        Task Onload(Guid lockerId, SimplifiedNLCloudFile[] files);
        Task Offload(Guid lockerId, SimplifiedNLCloudFile[] files);
        Task RenameLocker(Guid lockerId, string newName);
        Task InitializeGetQuota();
        Task QueueFixLockerChecksum(Guid lockerId);
    }
}
