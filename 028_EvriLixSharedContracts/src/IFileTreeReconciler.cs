/*
 * Computes file operation requests and whether to reconcile all vaults, optionally given local
 * file ids.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IFileTreeReconciler
{
    Task<(FileOperationRequest[] requests, bool triggerAllVaultReconciliation)> GetRequests(
        HashSet<Guid>? locallyExistingFileIds = null);
}
