/*
 * Returns file operation requests and a flag saying whether the tree was updated, optionally given
 * the ids of files that exist locally.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.FileTreeManager;

public interface IFileTreeReconciler
{
    Task<(FileOperationRequest[] requests, bool treeUpdated)> GetRequests(HashSet<Guid>? locallyExistingFileIds = null);
}
