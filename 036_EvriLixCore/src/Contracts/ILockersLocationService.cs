/*
 * Changes the lockers' location to a new path and returns a FileOperationResult.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts {
    public interface ILockersLocationService {
        Task<FileOperationResult> ChangeLockersLocation(string newLocation);
    }
}
