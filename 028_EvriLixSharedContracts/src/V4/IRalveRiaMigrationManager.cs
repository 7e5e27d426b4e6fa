using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaMigrationManager
{
    /// <summary>
    /// Reads migration state using the same unlock settings the session uses.
    /// </summary>
    Task<MigrationState> GetMigrationState(
        UnlockSettings settings,
        CancellationToken ct
    );

    Task Skip(CancellationToken ct);

    /// <summary>
    /// Runs migration signed with the user's signature key; returns an operation handle.
    /// </summary>
    RalveRiaOperation Run(
        byte[] userSignatureKey,
        CancellationToken ct
    );

    /**
     * Checks if there is a migrated node with the same tree index as desired item.
     * If so, returns that node for initializing a thumbnail record.
     */
    Task<Node> FindMigratedNode(Guid itemId, long treeIndex, CancellationToken ct);
}
