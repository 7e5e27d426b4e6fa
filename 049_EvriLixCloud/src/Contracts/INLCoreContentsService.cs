/*
 * Contract for fetching a locker's contents asynchronously as a RalveRiaCloudContentsResult.
 */
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface INLCoreContentsService
    {
        Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker);

        /// <summary>
        /// Returns the same result type as GetLockerContent, without icons.
        /// </summary>
        Task<RalveRiaCloudContentsResult> GetLockerContentWithoutIcons(Locker locker);
    }
}
