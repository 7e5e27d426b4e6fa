/*
 * Supplies the sync-root identity for a path and reports whether one is available or stale.
 */
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

internal interface ISyncRootIdentityProvider
{
    public SyncRootIdentity GetIdentity(string syncRootPath);
    public bool IsIdentityAvailable();
    public bool IsRegisteredIdentityStale();
}
