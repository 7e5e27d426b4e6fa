/*
 * Caches journal permissions by journal id, refreshes one journal or all, and signals changed
 * journal ids.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IJournalPermissionCache
{
    Observable<Guid> PermissionChanged { get; }

    Task<Permissions?> GetPermissionsAsync(Guid journalId);

    Task RefreshAsync(Guid journalId);

    Task InvalidateAndRefresh();
}
