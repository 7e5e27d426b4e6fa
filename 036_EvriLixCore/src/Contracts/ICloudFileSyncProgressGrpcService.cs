using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Reports the sync status of one file, or of several at once, for the given locker, with the locker's progress.
    /// </summary>
    public interface ICloudFileSyncProgressGrpcService
    {
        Task UpdateSingleFileSyncStatus(Guid lockerId, double progress, NLCloudFile file);

        Task UpdateMultipleFilesSyncStatus(Guid lockerId, double progress, NLCloudFile[] files);
    }
}
