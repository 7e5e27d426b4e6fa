/*
 * Moves lockers from a source path to a destination path and returns a FileOperationResult.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts {
    public interface ILockersLocationGrpcService {
        Task<FileOperationResult> MoveLockers(string source, string destination);
    }
}
