using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Reverts the given file paths in a read-only locker to their cloud versions.
    /// </summary>
    public interface IReadOnlyLockerHandler
    {
        Task<RalveRiaResult> ForceRevertFiles(Locker locker, string[] filePaths);
    }
}
