using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Provides methods for managing RalveRia Items in the journal.
/// </summary>
public interface IRalveRiaDeleteOperations
{
    /// <summary>
    /// Deletes the selected node from the RalveRia and from the local filesystem.
    /// </summary>
    /// <param name="nodeReference">The reference to the node.</param>
    /// <param name="deletionType">The deletion type (soft or hard).</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation DeleteNode(
        NodeReference nodeReference,
        DeletionType deletionType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists all soft deleted nodes in the RalveRia.
    /// </summary>
    Task<DeletedNode[]> ListSoftDeleteNodes();

    /// <summary>
    /// Calculates the total storage size of all soft-deleted nodes in the RalveRia.
    /// </summary>
    Task<long> SoftDeletedNodesStorageSize();

    /// <summary>
    /// Restores the soft deleted node in the RalveRia.
    /// </summary>
    /// <param name="nodeReference">The reference to the node.</param>
    /// <param name="resolutionStrategy">The conflict resolution strategy to apply if a node with the same name already exists.</param>
    /// <param name="cancellationToken">The token to cancel the operation with.</param>
    RalveRiaOperation RestoreNode(
        NodeReference nodeReference,
        ConflictResolutionStrategy resolutionStrategy,
        CancellationToken cancellationToken = default);
}
