/*
 * Contract for asynchronously fetching remote locker statuses, singly or in a batch, each wrapped
 * in a Result.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.Cloud
{
    public interface ICloudLockerStatusService
    {
        Task<Result<RalveRiaLockerRemoteStatus>> GetLockerRemoteStatus(Guid lockerId);

        /// <summary>
        /// The batch form returns one dictionary keyed by Guid.
        /// </summary>
        Task<Result<Dictionary<Guid, RalveRiaLockerRemoteStatus>>> GetLockerRemoteStatuses(
            Guid[] lockerIds);
    }
}
