/*
 * Contract for writing file statuses for a locker and for passing on sync progress.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.EventArguments;
using EvriLix.Data.Enums;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface IStatusUpdateCloudService
    {
        /// <summary>
        /// Files the call cannot give a more specific status receive defaultStatus, and the Result
        /// carries any failure.
        /// </summary>
        Task<Result> UpdateStatuses(RalveRiaFileInfo[] files, Locker locker, FileStatus defaultStatus);
        Task UpdateSyncStatus(NLCloudProgressEventArgs eventArgs);
    }
}
