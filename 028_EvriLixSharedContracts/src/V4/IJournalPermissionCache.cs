/*
 * Returns Permissions per journal Guid, refreshes one journal, or invalidates and refreshes
 * without an id.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.V4;

public interface IJournalPermissionCache
{
    Task<Permissions> GetPermissionsAsync(Guid journalId);

    Task RefreshAsync(Guid journalId);

    Task InvalidateAndRefresh();
}
