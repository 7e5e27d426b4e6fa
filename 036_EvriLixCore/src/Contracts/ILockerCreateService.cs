using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Creates a new locker; source and category are optional.
    /// </summary>
    public interface ILockerCreateService : IGrpcServiceBuilder
    {
        Task<Result<LockerCreateResult>> CreateLocker(string lockerFolderPath, LockerSource? lockerSource, AnalyticsCategory? eventCategory);
    }
}
