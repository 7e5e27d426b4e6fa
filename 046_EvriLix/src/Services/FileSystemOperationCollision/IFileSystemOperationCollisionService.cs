/*
 * Resolves collisions during file system operations into a FileSystemOperationCollisionDecision.
 * It decides either for a whole operation from its conflict data, or for a single file or folder
 * operation item.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileSystem.Shared.Operations;

namespace EvriLix.Services.FileSystemOperationCollision;

public interface IFileSystemOperationCollisionService
{
  Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData);

  Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItem fileSystemOperationItem);

  Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItem fileSystemOperationItem);
}
