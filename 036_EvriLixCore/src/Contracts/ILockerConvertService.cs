using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Converts an existing folder into a locker; the category may be null.
    /// </summary>
    public interface ILockerConvertService : IGrpcServiceBuilder
    {
        Task<Result<LockerCreateResult>> ConvertFolderToLocker(string sourceFolderPath, string lockerFolderPath, AnalyticsCategory? eventCategory);
    }
}
