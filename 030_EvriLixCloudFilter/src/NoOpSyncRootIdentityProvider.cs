using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// The V3 identity provider: V3 keeps no journal ids on its sync root, so the identity is empty, always
/// available and never stale.
/// </summary>
internal class NoOpSyncRootIdentityProvider : ISyncRootIdentityProvider
{
    public SyncRootIdentity GetIdentity(string syncRootPath) => default;

    public bool IsIdentityAvailable() => true;

    public bool IsRegisteredIdentityStale() => false;
}
