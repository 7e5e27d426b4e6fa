using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Reports sync status one file at a time for the given locker.
    /// </summary>
    public interface ICloudFileSyncProgressGrpcService
    {
        Task UpdateSingleFileSyncStatus(Guid lockerId, NLCloudFile file);
    }
}
