/*
 * Contract for creating a locker from a local path or, by name, in the cloud; both return
 * RalveRiaCreateLockerResult.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface INLCoreCreateLockerService
    {
        Task<RalveRiaCreateLockerResult> CreateLocalLocker(string lockerPath);
        Task<RalveRiaCreateLockerResult> CreateCloudLocker(string lockerName);
    }
}
