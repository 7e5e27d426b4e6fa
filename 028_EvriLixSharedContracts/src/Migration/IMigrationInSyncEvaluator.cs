/*
 * Decides asynchronously whether a migrated item, given its context and open handle, should be
 * marked in sync.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Contracts.Migration;

public interface IMigrationInSyncEvaluator
{
    Task<bool> ShouldSetInSync(MigrationItemContext context, SafeHandle handle, CancellationToken ct);
}
