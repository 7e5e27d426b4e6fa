/*
 * Gets migration state, skips or runs migration with a signature key, and finds migrated nodes by
 * item and tree index.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IRalveRiaMigrationManager
{
    Task<MigrationState> GetMigrationState(UnlockSettings settings, CancellationToken ct);
    Task Skip(CancellationToken ct);
    RalveRiaOperation Run(byte[] userSignatureKey, CancellationToken ct);
    Task<Node?> FindMigratedNode(Guid itemId, long treeIndex, CancellationToken ct);
}
