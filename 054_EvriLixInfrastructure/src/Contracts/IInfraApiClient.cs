/*
 * Lower-level API calls for vault identities and user keychains: create, update and list
 * identities, update a password, and fetch active keychains. Unlike IApiUserKeyService, these
 * return no Result wrapper.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Api.Contracts;

namespace EvriLix.Infrastructure.Contracts
{
    public interface IInfraApiClient
    {
        Task UpdateIdentity(IdentityUpdateRequest updatedIdentity, CancellationToken cancellationToken);

        Task CreateIdentity(VaultIdentity identity, CancellationToken cancellationToken);

        Task<VaultIdentity[]> GetUserIdentities(CancellationToken cancellationToken);

        Task UpdateUserPassword(UserKeyChain keychainToUpdate, CancellationToken cancellationToken);

        Task<ApiKeyChain[]> GetUserActiveKeyChains(CancellationToken cancellationToken);
    }
}
