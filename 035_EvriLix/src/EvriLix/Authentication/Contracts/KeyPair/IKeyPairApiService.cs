/*
 * API contract to fetch, create and update vault identities. Fetch and create both return identity
 * arrays, and an update carries a timestamp offset.
 */
using EvriLix.Authentication.Models.Identity;

namespace EvriLix.Authentication.Contracts.KeyPair;

internal interface IKeyPairApiService
{
    Task<VaultIdentityResponse[]> GetUserIdentitiesSilent(CancellationToken token = default);
    Task<VaultIdentityResponse[]> CreateUserIdentity(VaultIdentityRequest identity, CancellationToken token = default);
    Task UpdateUserIdentity(VaultIdentityUpdateRequest identity, DateTimeOffset dateOffset, CancellationToken token = default);
}
