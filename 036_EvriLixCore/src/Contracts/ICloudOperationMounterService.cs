/*
 * Mounts a locker for cloud sync, returning a Result that wraps the mount response. Unmounts by
 * cloud operation id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Core.Models;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts
{
    public interface ICloudOperationMounterService
    {
        Task<Result<CloudOperationMountResponse>> MountForCloudSync(Locker locker);
        Task UnmountCloud(Guid cloudOperationId);
    }
}
