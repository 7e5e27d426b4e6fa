/*
 * Contract for pushing a locker's cloud contents result, keyed by the locker's Guid, as its sync
 * status.
 */
using EvriLix.Data.Models.Cloud;
using System;
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    public interface IClientCloudGrpcService
    {
        Task UpdateLockerSyncStatus(Guid lockerId, RalveRiaCloudContentsResult info);
    }
}
