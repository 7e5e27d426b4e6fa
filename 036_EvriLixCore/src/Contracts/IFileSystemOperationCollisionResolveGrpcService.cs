/*
 * Asks how to resolve a file-system operation collision and returns the decision.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;

namespace EvriLix.Core.Contracts
{
    public interface IFileSystemOperationCollisionResolveGrpcService
    {
        Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData);
        /// <summary>
        /// Files and folders take the same DTO type, so the method called tells them apart.
        /// </summary>
        Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItemDTO fileSystemOperationItemDTO);
        Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItemDTO fileSystemOperationItemDTO);
    }
}
