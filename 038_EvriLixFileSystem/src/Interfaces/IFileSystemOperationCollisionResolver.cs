/*
 * Declares how a name clash during an operation is settled. A decision comes from conflict data,
 * or separately for a file item or a folder item.
 */
using EvriLix.FileSystem.Operations;
using EvriLix.FileSystem.Structure;

namespace EvriLix.FileSystem.Interfaces
{
    public interface IFileSystemOperationCollisionResolver
    {
        FileSystemOperationCollisionDecision Resolve(FileConflictData fileConflictData);

        FileSystemOperationCollisionDecision ResolveFile(FileSystemOperationItem fileOperationItem);

        FileSystemOperationCollisionDecision ResolveFolder(FileSystemOperationItem fileOperationItem);
    }
}
