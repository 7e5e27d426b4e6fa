/*
 * Declares the vault identity calls: fetching the user's identities, creating one, and updating
 * one together with a date offset.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IKeyPairApiService
{
    public Task<VaultIdentityResponse[]> GetUserIdentitiesSilent(CancellationToken token = default);

    public Task<VaultIdentityResponse[]> CreateUserIdentity(VaultIdentityRequest identity, CancellationToken token = default);

    public Task UpdateUserIdentity(VaultIdentityUpdateRequest identity, DateTimeOffset dateOffset, CancellationToken token = default);
}
