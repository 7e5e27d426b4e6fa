using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Handler behind INLCoreCreateLockerService; same split between local path and cloud name.
    /// </summary>
    public interface ICreateLockerHandler
    {
        Task<RalveRiaCreateLockerResult> CreateLocalLocker(string lockerPath);
        Task<RalveRiaCreateLockerResult> CreateCloudLocker(string lockerName);
        /// <summary>
        /// The cloud locker of an existing locker, under its id and keys.
        /// </summary>
        Task<RalveRiaCreateLockerResult> CreateCloudLocker(Locker locker, ContainerKeys keys);
    }
}
