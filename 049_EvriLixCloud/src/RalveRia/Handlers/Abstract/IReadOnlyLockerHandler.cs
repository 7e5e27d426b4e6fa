/*
 * Contract for forcing a revert of the given file paths within a locker.
 */
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract {
    public interface IReadOnlyLockerHandler {
        Task<RalveRiaResult> ForceRevertFiles(Locker locker, string[] filePaths);
    }
}
