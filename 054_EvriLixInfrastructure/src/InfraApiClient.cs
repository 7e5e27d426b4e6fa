/*
 * Sends identity and key chain requests through the HttpClient that the token handler supplies.
 * Request bodies are built with SerializeContent and a contract resolver chosen for each call, and
 * identities are read back with the same OriginalBase64Resolver that writes them. When a write or
 * the identity read fails, the status code and the parsed error body are logged and
 * EnsureSuccessStatusCode then throws, so callers get an exception rather than a result value.
 */
#nullable enable
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using EvriLix.Api;
using EvriLix.Api.Contracts;
using EvriLix.Api.Utility;
using EvriLix.Core.Json;
using EvriLix.Infrastructure.Api;
using EvriLix.Infrastructure.Api.Contracts;
using EvriLix.Infrastructure.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure
{
    [AppScope(Scope.PerApplicationLife, loadOnAppBootstrap: true)]
    public class InfraApiClient : ApiClientBase, IInfraApiClient
    {
        private readonly HttpClient _client;

        public InfraApiClient(ITokenHandler tokenHandler,
            IMelranexLogger logger) : base(tokenHandler, logger)
        {
            // The client is taken once here and reused for every request this instance makes.
            _client = tokenHandler.GetClient();
        }

        public async Task CreateIdentity(VaultIdentity identity, CancellationToken cancellationToken)
        {
            // Identities are written with OriginalBase64Resolver, and GetUserIdentities reads them
            // with the same resolver, so both directions use one contract.
            var content = identity.SerializeContent(new OriginalBase64Resolver());
            using (var response = await _client.PostAsync(InfraEndpoints.USER_IDENTITY, content, cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // The error body is read before EnsureSuccessStatusCode throws, because the
                    // response is disposed once the using block exits.
                    Logger.Error($"Creating the identity failed with status code {response.StatusCode}" +
                                 $". Error: {await ParseError(response)}");
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        public async Task UpdateIdentity(IdentityUpdateRequest updatedIdentity, CancellationToken cancellationToken)
        {
            var content = updatedIdentity.SerializeContent(new OriginalBase64Resolver());
            // This uses the same endpoint as CreateIdentity but sends the request as PUT.
            using (var response = await _client.PutAsync(InfraEndpoints.USER_IDENTITY, content, cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Error($"Updating the identity failed with status code {response.StatusCode}" +
                                 $". Error: {await ParseError(response)}");
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        public async Task<VaultIdentity[]> GetUserIdentities(CancellationToken cancellationToken)
        {
            using (var response = await _client.GetAsync(InfraEndpoints.USER_IDENTITY, cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Error($"Getting user identities failed with status code {response.StatusCode}" +
                                 $". Error: {await ParseError(response)}");
                    response.EnsureSuccessStatusCode();
                }

                var serializerSettings = new JsonSerializerSettings
                {
                    ContractResolver = new OriginalBase64Resolver()
                };

                // This line runs only on success, and it deserializes the array with the resolver
                // the two identity writes use.
                return await response.Content.ReadAsJsonAsync<VaultIdentity[]>(serializerSettings);
            }
        }

        public async Task UpdateUserPassword(Data.Tray.Models.UserKeyChain keychainToUpdate,
            CancellationToken cancellationToken)
        {
            // The key chain is serialized with KeychainPasswordUpdateResolver, and its Guid is
            // formatted into UPDATE_USER_KEYCHAIN to address that chain.
            var content = keychainToUpdate.SerializeContent(new KeychainPasswordUpdateResolver());
            // A rejected PATCH is logged and then throws.
            using (var response = await _client.PatchAsync(string.Format(InfraEndpoints.UPDATE_USER_KEYCHAIN, keychainToUpdate.Guid),
                content, cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Error($"Updating the keychain password failed with status code {response.StatusCode}" +
                                 $". Error: {await ParseError(response)}");
                    response.EnsureSuccessStatusCode();
                }
            }
        }

        public async Task<ApiKeyChain[]> GetUserActiveKeyChains(CancellationToken cancellationToken)
        {
            // UrlQueryBuilder turns the filter object into query parameters so that only active
            // key chains are requested.
            var filter = new GetUserKeyChainsFilter { UsersKeychainsActive = true };
            var url = UrlQueryBuilder.GetUrlWithParams(InfraEndpoints.USER_KEYCHAINS, filter);
            using (var response = await _client.GetAsync(url, cancellationToken))
            {
                var deserializationSettings = new JsonSerializerSettings
                {
                    ContractResolver = new KeychainCreateResolver()
                };

                // Unlike the other methods, a failure here throws without logging the status or
                // the error body.
                response.EnsureSuccessStatusCode();
                // The body is read as a string and deserialized with KeychainCreateResolver
                // instead of going through ReadAsJsonAsync.
                return JsonConvert.DeserializeObject<ApiKeyChain[]>(await response.Content.ReadAsStringAsync(),
                    deserializationSettings);
            }
        }
    }
}
