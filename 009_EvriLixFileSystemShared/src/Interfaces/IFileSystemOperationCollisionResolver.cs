using System.Threading.Tasks;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileSystem.Shared.Operations;

namespace EvriLix.FileSystem.Shared.Interfaces;

/// <summary>
/// Decides how an operation handles name collisions: once for the whole operation from conflict
/// data, or separately for each colliding file or folder item. Each decision arrives
/// asynchronously.
/// </summary>
public interface IFileSystemOperationCollisionResolver
{
    Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData);

    Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItem fileSystemOperationItem);

    Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItem fileSystemOperationItem);
}
