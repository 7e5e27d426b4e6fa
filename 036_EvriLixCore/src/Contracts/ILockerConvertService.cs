using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Converts an existing folder into a locker of the given type.
    /// </summary>
    public interface ILockerConvertService : IGrpcServiceBuilder
    {
        Task<Result<LockerCreateResult>> ConvertFolderToLocker(string sourceFolderPath, string lockerFolderPath, ConvertToLockerType type);
    }
}
