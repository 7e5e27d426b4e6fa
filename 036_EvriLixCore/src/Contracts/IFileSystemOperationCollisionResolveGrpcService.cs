using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Returns a decision when a copy or move hits an existing item, for the operation, a file or a
    /// folder.
    /// </summary>
    public interface IFileSystemOperationCollisionResolveGrpcService
    {
        Data.Models.FileSystemOperationCollisionDecision ResolveOperation(FileConflictData fileConflictData);
        Data.Models.FileSystemOperationCollisionDecision ResolveFile(FileSystemOperationItemDTO fileSystemOperationItemDTO);
        Data.Models.FileSystemOperationCollisionDecision ResolveFolder(FileSystemOperationItemDTO fileSystemOperationItemDTO);
    }
}
