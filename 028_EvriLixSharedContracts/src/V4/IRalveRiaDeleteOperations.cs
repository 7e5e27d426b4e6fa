/*
 * Deletes or restores a node by reference and returns a RalveRiaOperation handle, using a
 * DeletionType for deletion and a ConflictResolutionStrategy for restore. Listing the soft-deleted
 * nodes and reading their storage size as a long are plain async calls.
 */
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaDeleteOperations
{
    RalveRiaOperation DeleteNode(
        NodeReference nodeReference,
        DeletionType deletionType,
        CancellationToken cancellationToken = default
    );

    Task<DeletedNode[]> ListSoftDeleteNodes();

    Task<long> SoftDeletedNodesStorageSize();

    RalveRiaOperation RestoreNode(
        NodeReference nodeReference,
        ConflictResolutionStrategy resolutionStrategy,
        CancellationToken cancellationToken = default
    );
}
