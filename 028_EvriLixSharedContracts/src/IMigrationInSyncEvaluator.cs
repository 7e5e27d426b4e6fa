using System.Runtime.InteropServices;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// The handle is the open handle of the migrated item.
/// </summary>
public interface IMigrationInSyncEvaluator
{
    /// <summary>
    /// Determines whether the item's hydration should be marked as
    /// in-sync (blocking Smart Sync re-hydration) after migration.
    /// </summary>
    Task<bool> ShouldSetInSync(MigrationItemContext context, SafeHandle handle, CancellationToken ct);
}
