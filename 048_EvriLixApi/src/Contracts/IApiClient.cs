using EvriLix.Api.Contracts.Container;
using EvriLix.Api.Contracts.OAuth;
using EvriLix.Api.Contracts.User;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Enums;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts.Items;
using EvriLix.Api.Contracts.MultiFactorAuthentication;
using EvriLix.Data.Tray.Models;
using IdentityUpdateRequest = EvriLix.Infrastructure.Api.Contracts.IdentityUpdateRequest;
using VaultIdentity = EvriLix.Infrastructure.Api.Contracts.VaultIdentity;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;

namespace EvriLix.Api.Contracts {
    /// <summary>
    /// This is the single contract that covers sign-in, key chains, identities, vault items, stored
    /// values and container listings, so an implementation must supply every member.
    /// </summary>
    public interface IApiClient {
        /// <summary>
        /// Authenticate a user through OAuth with login using email and a SRP auth/verifier
        /// </summary>
        /// <param name="loginType"></param>
        /// <param name="verifier">SRP auth/verifier</param>
        /// <returns>LoginRespons object containing the information related to the comunication with the Auth Service Provider, e.g. RablitMQ</returns>
        Task<LoginResponse> Authenticate(LoginType loginType, byte[] verifier, CancellationToken cancellationToken);

        /// <summary>
        /// The result carries no payload, so only success or failure can be read from it.
        /// </summary>
        Task<Result> GetToken(TokenRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Authenticate a user through OAuth
        /// </summary>
        /// <param name="authenticationToken"></param>
        /// <param name="renewalToken"></param>
        void Authenticate(string authenticationToken, string renewalToken);

        /// <summary>
        /// Gets a logged user
        /// </summary>
        /// <returns>A User object that contains the data related to a logged user</returns>
        Task<EvriLix.Core.UserSession.User> GetUser(CancellationToken cancellationToken);
        Task<UserDetails> GetCurrentUserDetails(CancellationToken cancellationToken);

        /// <summary>
        /// The token is optional here and defaults to default(CancellationToken), which cannot be
        /// cancelled.
        /// </summary>
        Task<Result<MqttBrokerResult>> CreateTokenForNC(string appUserId, CancellationToken token = default);
        Task<IList<UserService>> GetUserServices(CancellationToken token);
        Task SendUserInvites(IEnumerable<string> emails, string shareFileName, CancellationToken token);

        Task DeleteUserToken(CancellationToken token);
        /// <summary>
        /// Fetches the keys for the user based on whether the current keychain in the api headers is active
        /// </summary>
        Task<Result<IList<ApiKeyChain>>> GetUserActiveKeyChains(CancellationToken cancellationToken);
        /// <summary>
        /// Fetches the user keychains based on the guid passed
        /// </summary>
        Task<Result<IList<ApiKeyChain>>> GetUserKeyChains(Guid guid, CancellationToken cancellationToken);
        /// <summary>
        /// Calls an endpoint that creates a user keychain
        /// </summary>
        Task<Result> CreateUserKeyChain(UserKeyChain keychainToCreate, CancellationToken cancellationToken);
        /// <summary>
        /// Updates an user keychain used by recovery object update flow to update password keychain
        /// </summary>
        Task<Result> UpdateUserPassword(UserKeyChain keychainToUpdate, CancellationToken cancellationToken);
        /// <summary>
        /// Updates user recovery object
        /// </summary>
        Task<Result> UpdateUserRecovery(UserKeyChain keychainToUpdate, CancellationToken cancellationToken);
        /// <summary>
        /// Returns user keys based on an email. Used in s/m sharing between the users who does not have shared vaults/identities
        /// </summary>
        Task<Result<UserKeyChain>> GetKeysByUserEmail(string email, CancellationToken cancellationToken);
        
        /// <summary>
        /// Returns user keys based on an email. Used in s/m sharing between the users who does not have shared vaults/identities
        /// </summary>
        Task<Result<IEnumerable<PublicKeysWithTrust>>> GetKeysByUserEmail_V2(IEnumerable<string> emails, CancellationToken token);
        /// <summary>
        /// Creates an identity for the user
        /// </summary>
        Task<Result> CreateIdentity(VaultIdentity identity, CancellationToken cancellationToken);
        /// <summary>
        /// Updates the identity for the user
        /// </summary>
        Task<Result> UpdateIdentity(IdentityUpdateRequest updatedIdentity, CancellationToken cancellationToken);
        /// <summary>
        /// Gets the user identity
        /// </summary>
        Task<Result<IEnumerable<VaultIdentity>>> GetUserIdentities(CancellationToken cancellationToken);
        /// <summary>
        /// Endpoint to create vault(s)/groups in the API
        /// </summary>
        Task<Result> CreateVaultItems(IEnumerable<VaultItem> items);
        /// <summary>
        /// This method takes no cancellation token, so a caller cannot cancel it through this
        /// contract.
        /// </summary>
        Task<Result<VaultSharableItem>> GetItemById(Guid itemId, SingleItemRequest request);
        Task<Result<IEnumerable<VaultSharableItem>>> GetItems(GetItemsRequest request, CancellationToken token);
        /// <summary>
        /// Both DeleteItems and UpdateItems take a concrete List rather than an IEnumerable, so
        /// callers must materialise the batch before calling.
        /// </summary>
        Task<Result> DeleteItems(List<VaultItemDeleteRequest> itemsToDelete, CancellationToken token);
        Task<Result> UpdateItems(List<VaultItemUpdateRequest> itemsToUpdate, CancellationToken token);
        Task<Result<MultiFactorAuthenticationStatusResponse>> GetMultiFactorAuthenticationStatus(CancellationToken cancellationToken);
        Task<Result<TrustedPassToken>> GetTrustedPassToken(CancellationToken cancellationToken);
        /// <summary>
        /// Gets the country code for the authenticated device
        /// </summary>
        Task<string> GetCountryCode();
        /// <summary>
        /// This takes no arguments and returns nothing, so callers get no signal of what was
        /// cleared.
        /// </summary>
        void ClearCache();
        /// <summary>
        /// This returns a plain bool rather than a Result, so no failure detail reaches the caller.
        /// </summary>
        Task<bool> VerifyUserAuthenticated();
        /* Container API methods */
        Task<Result<StorageValue>> GetStorageValue(string key, CancellationToken token = default);
        Task<Result<StorageValue>> AddStorageValue(string key, string value, CancellationToken token = default);
        Task<Result<StorageValue>> UpdateStorageValue(string key, string value, CancellationToken token = default);
        /// <summary>
        /// The count is unsigned, which matches the uint offset and limit used for paging with
        /// GetContainerGuids.
        /// </summary>
        Task<Result<uint>> GetContainerGuidCount();
        /// <summary>
        /// This overload takes no filter and has no defaults, so the offset and limit must always
        /// be given. Calls that pass only two uint values bind here rather than to the filtered
        /// overload.
        /// </summary>
        Task<Result<IList<EncryptedContainerGuids>>> GetContainerGuids(uint offset, uint limit);
        /// <summary>
        /// With every argument omitted this reads from offset 0 with a limit of 100 and a null
        /// filter, so a caller wanting more than 100 entries has to page by raising the offset, for
        /// example offset 100 and limit 100 for the second page.
        /// </summary>
        Task<Result<IList<EncryptedContainerGuids>>> GetContainerGuids(ContainerFilter filter = null, uint offset = 0, uint limit = 100);
        /// <summary>
        /// The cancellation token comes first and is required here, unlike most methods in this
        /// interface. forceCheck defaults to false.
        /// </summary>
        Task<bool> ConnectionCheck(CancellationToken token, bool forceCheck = false);
        Task<Result<ContainerConfigAndShareListItems>> GetContainerConfigurationAndShareListItems(ContainerFilter filter);
    }
}
