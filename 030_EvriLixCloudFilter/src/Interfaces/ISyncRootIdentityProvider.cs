/*
 * Resolves a sync root path to its SyncRootIdentity.
 */
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter.Interfaces;

internal interface ISyncRootIdentityProvider
{
    SyncRootIdentity GetIdentity(string syncRootPath);
}
