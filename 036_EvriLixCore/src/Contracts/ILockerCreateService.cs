using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Creates a new locker: a local one at a path, or a cloud one by its name.
    /// </summary>
    public interface ILockerCreateService : IGrpcServiceBuilder
    {
        Task<Result<LockerCreateResult>> CreateLocalLocker(string lockerPath);
        Task<Result<LockerCreateResult>> CreateCloudLocker(string lockerName);
    }
}
