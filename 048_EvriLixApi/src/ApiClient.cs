using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.Container;
using EvriLix.Api.Contracts.Items;
using EvriLix.Api.Contracts.MultiFactorAuthentication;
using EvriLix.Api.Contracts.OAuth;
using EvriLix.Api.Contracts.User;
using EvriLix.Api.DefaultValues;
using EvriLix.Api.Utility;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Json;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using IdentityUpdateRequest = EvriLix.Infrastructure.Api.Contracts.IdentityUpdateRequest;
using VaultIdentity = EvriLix.Infrastructure.Api.Contracts.VaultIdentity;
using User = EvriLix.Core.UserSession.User;
using UserKeyChainsFilters = EvriLix.Api.Contracts.User.Filters;

namespace EvriLix.Api
{
    /// <summary>
    /// The API of the user's account (sign-in, key chains, identities, vault items, stored values and
    /// lockers), over the token handler's client. Stored values are cached until ClearCache.
    /// </summary>
    [AppScope(Scope.Singleton, registerAsInterface: true, appUsing: AppUsing.SysTray)]
    public class ApiClient : ApiClientBase, IApiClient
    {
        private const string STORAGE_VALUES_ROOT = "";
        private readonly HttpClient _client;
        private readonly KeyValueCache _storageValues = new KeyValueCache();

        public ApiClient(ITokenHandler tokenHandler, IMelranexLogger logger) : base(tokenHandler, logger)
        {
            _client = tokenHandler.GetClient();
        }

        public async Task<LoginResponse> Authenticate(LoginType loginType, byte[] verifier, CancellationToken cancellationToken)
        {
            // Only the SHA-256 of the hex verifier goes out here; the verifier itself follows in GetToken.
            var challenge = Sodium.Utilities.BinaryToHex(SHA256.HashData(Encoding.UTF8.GetBytes(Sodium.Utilities.BinaryToHex(verifier))));
            var request = new LoginRequest { Challenge = challenge, PreferredFlow = loginType.ToDisplayName() };
            using var response = await _client.PostAsync(ApiEndpoints.OAuthLogin, request.SerializeContent(), cancellationToken);
            await EnsureSuccess(response, "Starting the sign-in");
            return await response.Content.ReadAsJsonAsync<LoginResponse>();
        }

        public async Task<Result> GetToken(TokenRequest request, CancellationToken cancellationToken)
        {
            var result = await Send<TokenResponse>(HttpMethod.Post, ApiEndpoints.OAuthToken, request, cancellationToken);
            if (!result.Success)
            {
                return result;
            }

            UpdateTokens(result.Value.Token, result.Value.RenewToken);
            return Result.Ok(result.Value);
        }

        public void Authenticate(string authenticationToken, string renewalToken)
            => UpdateTokens(authenticationToken, renewalToken);

        public async Task<User> GetUser(CancellationToken cancellationToken)
        {
            using var response = await _client.GetAsync(ApiEndpoints.CurrentUser, cancellationToken);
            await EnsureSuccess(response, "Getting the user");
            return await response.Content.ReadAsJsonAsync<User>(Settings(new UserContractResolver()));
        }

        public async Task<UserDetails> GetCurrentUserDetails(CancellationToken cancellationToken)
        {
            using var response = await _client.GetAsync(ApiEndpoints.CurrentUser, cancellationToken);
            await EnsureSuccess(response, "Getting the user details");
            return await response.Content.ReadAsJsonAsync<UserDetails>();
        }

        public Task<Result<MqttBrokerResult>> CreateTokenForNC(string appUserId, CancellationToken token = default)
            => Send<MqttBrokerResult>(HttpMethod.Post, ApiEndpoints.NotificationCenterCreateToken, new { app_user_id = appUserId }, token);

        public async Task<IList<UserService>> GetUserServices(CancellationToken token)
        {
            using var response = await _client.GetAsync(ApiEndpoints.UserServices, token);
            await EnsureSuccess(response, "Getting the user services");
            return await response.Content.ReadAsJsonAsync<List<UserService>>() ?? new List<UserService>();
        }

        public async Task SendUserInvites(IEnumerable<string> emails, string shareFileName, CancellationToken token)
        {
            var request = new SendEmailsRequest(emails.ToList(), new SendEmailsMetadata(shareFileName));
            using var response = await _client.PostAsync(ApiEndpoints.UserInvitation, request.SerializeContent(), token);
            await EnsureSuccess(response, "Sending the invites");
        }

        public async Task DeleteUserToken(CancellationToken token)
        {
            using var response = await _client.PostAsync(ApiEndpoints.DeleteUserToken, null, token);
            await EnsureSuccess(response, "Deleting the token");
        }

        public Task<Result<IList<ApiKeyChain>>> GetUserActiveKeyChains(CancellationToken cancellationToken)
            => GetKeyChains(new UserKeyChainsFilters(), cancellationToken);

        public Task<Result<IList<ApiKeyChain>>> GetUserKeyChains(Guid guid, CancellationToken cancellationToken)
            => GetKeyChains(new UserKeyChainsFilters(usersKeychainsGuid: guid.ToString()), cancellationToken);

        public Task<Result> CreateUserKeyChain(UserKeyChain keychainToCreate, CancellationToken cancellationToken)
            => Send(HttpMethod.Post, ApiEndpoints.UserKeychains, keychainToCreate, cancellationToken, new KeychainCreateResolver());

        public Task<Result> UpdateUserPassword(UserKeyChain keychainToUpdate, CancellationToken cancellationToken)
            => Send(HttpMethod.Patch, string.Format(ApiEndpoints.UpdateUserKeychain, keychainToUpdate.Guid), keychainToUpdate,
                cancellationToken, new KeychainPasswordUpdateResolver());

        public Task<Result> UpdateUserRecovery(UserKeyChain keychainToUpdate, CancellationToken cancellationToken)
            => Send(HttpMethod.Patch, string.Format(ApiEndpoints.UpdateUserKeychain, keychainToUpdate.Guid), keychainToUpdate,
                cancellationToken, new KeychainRecoveryUpdateResolver());

        public async Task<Result<UserKeyChain>> GetKeysByUserEmail(string email, CancellationToken cancellationToken)
        {
            var url = UrlQueryBuilder.GetUrlWithParams(ApiEndpoints.UserKeychainByEmail, new GetUserKeyChainsFilter(new UserKeyChainsFilters(email)));
            var result = await Send<UserKeyChain[]>(HttpMethod.Get, url, null, cancellationToken, new PublicKeyResolver());
            if (!result.Success)
            {
                return Result.Fail<UserKeyChain>(result);
            }

            var keyChain = result.Value?.FirstOrDefault();
            return keyChain == null ? Result.Fail<UserKeyChain>($"No keys found for {email}") : Result.Ok(keyChain);
        }

        public async Task<Result<IEnumerable<PublicKeysWithTrust>>> GetKeysByUserEmail_V2(IEnumerable<string> emails, CancellationToken token)
        {
            var url = string.Format(ApiEndpoints.UserKeysByEmail, string.Join("&emails[]=", emails.Select(Uri.EscapeDataString)));
            var result = await Send<PublicKeysWithTrust[]>(HttpMethod.Get, url, null, token);
            return result.Success ? Result.Ok<IEnumerable<PublicKeysWithTrust>>(result.Value) : Result.Fail<IEnumerable<PublicKeysWithTrust>>(result);
        }

        public Task<Result> CreateIdentity(VaultIdentity identity, CancellationToken cancellationToken)
            => Send(HttpMethod.Post, ApiEndpoints.UserIdentity, identity, cancellationToken, new OriginalBase64Resolver());

        public Task<Result> UpdateIdentity(IdentityUpdateRequest updatedIdentity, CancellationToken cancellationToken)
            => Send(HttpMethod.Put, ApiEndpoints.UserIdentity, updatedIdentity, cancellationToken, new OriginalBase64Resolver());

        public async Task<Result<IEnumerable<VaultIdentity>>> GetUserIdentities(CancellationToken cancellationToken)
        {
            var result = await Send<VaultIdentity[]>(HttpMethod.Get, ApiEndpoints.UserIdentity, null, cancellationToken, new OriginalBase64Resolver());
            return result.Success ? Result.Ok<IEnumerable<VaultIdentity>>(result.Value) : Result.Fail<IEnumerable<VaultIdentity>>(result);
        }

        public Task<Result> CreateVaultItems(IEnumerable<VaultItem> items)
            => Send(HttpMethod.Post, ApiEndpoints.UserItems, items, CancellationToken.None, new OriginalBase64Resolver());

        public Task<Result<VaultSharableItem>> GetItemById(Guid itemId, SingleItemRequest request)
            => Send<VaultSharableItem>(HttpMethod.Get, UrlQueryBuilder.GetUrlWithParams($"{ApiEndpoints.UserItems}/{itemId}", request), null,
                CancellationToken.None, new OriginalBase64Resolver());

        public async Task<Result<IEnumerable<VaultSharableItem>>> GetItems(GetItemsRequest request, CancellationToken token)
        {
            var result = await Send<VaultSharableItem[]>(HttpMethod.Get, UrlQueryBuilder.GetUrlWithParams(ApiEndpoints.UserItems, request), null,
                token, new OriginalBase64Resolver());
            return result.Success ? Result.Ok<IEnumerable<VaultSharableItem>>(result.Value) : Result.Fail<IEnumerable<VaultSharableItem>>(result);
        }

        public Task<Result> DeleteItems(List<VaultItemDeleteRequest> itemsToDelete, CancellationToken token)
            => Send(HttpMethod.Delete, ApiEndpoints.UserItems, itemsToDelete, token);

        public Task<Result> UpdateItems(List<VaultItemUpdateRequest> itemsToUpdate, CancellationToken token)
            => Send(HttpMethod.Patch, ApiEndpoints.UserItems, itemsToUpdate, token, new OriginalBase64Resolver());

        public Task<Result<MultiFactorAuthenticationStatusResponse>> GetMultiFactorAuthenticationStatus(CancellationToken cancellationToken)
            => Send<MultiFactorAuthenticationStatusResponse>(HttpMethod.Get, ApiEndpoints.MultiFactorAuthenticationStatus, null, cancellationToken);

        public Task<Result<TrustedPassToken>> GetTrustedPassToken(CancellationToken cancellationToken)
            => Send<TrustedPassToken>(HttpMethod.Post, ApiEndpoints.TrustedPassToken, null, cancellationToken);

        public async Task<string> GetCountryCode()
        {
            var result = await Send<Location>(HttpMethod.Get, ApiEndpoints.IpsSights, null, CancellationToken.None);
            return result.Value?.CountryCode;
        }

        public void ClearCache() => _storageValues.Purge();

        public async Task<Result<StorageValue>> GetStorageValue(string key, CancellationToken token = default)
        {
            var cached = _storageValues.Get(key);
            if (cached != null)
            {
                return Result.Ok(cached);
            }

            return await SendStorageValue(HttpMethod.Get, StorageValueUrl(key), null, token);
        }

        public Task<Result<StorageValue>> AddStorageValue(string key, string value, CancellationToken token = default)
            => SendStorageValue(HttpMethod.Post, StorageValueUrl(string.Empty).TrimEnd('/'), new StorageValue { Key = key, Value = value }, token);

        public Task<Result<StorageValue>> UpdateStorageValue(string key, string value, CancellationToken token = default)
            => SendStorageValue(HttpMethod.Patch, StorageValueUrl(key), new { value }, token);

        public async Task<Result<uint>> GetContainerGuidCount()
        {
            var result = await Send<Counts>(HttpMethod.Get, ApiEndpoints.UserContainersCount, null, CancellationToken.None);
            return result.Success ? Result.Ok(result.Value?.Count ?? 0) : Result.Fail<uint>(result);
        }

        public Task<Result<IList<EncryptedContainerGuids>>> GetContainerGuids(uint offset, uint limit)
            => GetContainerGuids(null, offset, limit);

        public async Task<Result<IList<EncryptedContainerGuids>>> GetContainerGuids(ContainerFilter filter = null, uint offset = 0, uint limit = 100)
        {
            var url = string.Format(ApiEndpoints.GetUserContainers, offset, limit);
            if (filter != null)
            {
                url += "&" + UrlQueryBuilder.GetUrlWithParams(string.Empty, filter).TrimStart('?');
            }

            var result = await Send<EncryptedContainerGuids[]>(HttpMethod.Get, url, null, CancellationToken.None, new EncryptedContainerGuidsResolver());
            return result.Success ? Result.Ok<IList<EncryptedContainerGuids>>(result.Value ?? Array.Empty<EncryptedContainerGuids>()) : Result.Fail<IList<EncryptedContainerGuids>>(result);
        }

        public Task<bool> ConnectionCheck(CancellationToken token, bool forceCheck = false)
            => ConnectionCheck(ApiEndpoints.CurrentUser, token, forceCheck);

        public Task<Result<ContainerConfigAndShareListItems>> GetContainerConfigurationAndShareListItems(ContainerFilter filter)
            => Send<ContainerConfigAndShareListItems>(HttpMethod.Get, UrlQueryBuilder.GetUrlWithParams(ApiEndpoints.UserContainersWithShares, filter), null,
                CancellationToken.None, new ContainerConfigAndShareListItemsResolver());

        private static string StorageValueUrl(string key) => string.Format(ApiEndpoints.StorageValues, STORAGE_VALUES_ROOT, key);

        private async Task<Result<StorageValue>> SendStorageValue(HttpMethod method, string url, object body, CancellationToken token)
        {
            var result = await Send<StorageValue>(method, url, body, token);
            if (result.Success && result.Value != null)
            {
                _storageValues.Add(result.Value);
            }

            return result;
        }

        private async Task<Result<IList<ApiKeyChain>>> GetKeyChains(UserKeyChainsFilters filters, CancellationToken cancellationToken)
        {
            var url = UrlQueryBuilder.GetUrlWithParams(ApiEndpoints.UserKeychains, new GetUserKeyChainsFilter(filters));
            var result = await Send<ApiKeyChain[]>(HttpMethod.Get, url, null, cancellationToken, new KeychainCreateResolver());
            return result.Success ? Result.Ok<IList<ApiKeyChain>>(result.Value ?? Array.Empty<ApiKeyChain>()) : Result.Fail<IList<ApiKeyChain>>(result);
        }

        private async Task<Result> Send(HttpMethod method, string url, object body, CancellationToken token, IContractResolver resolver = null)
        {
            try
            {
                using var response = await SendRequest(method, url, body, token, resolver);
                return response.IsSuccessStatusCode ? Result.Ok() : Result.Fail<object>(await ParseError(response), (int)response.StatusCode);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Logger.Warning($"Request `{method} {url}` failed: {e.Message}");
                return Result.Fail(e);
            }
        }

        private async Task<Result<T>> Send<T>(HttpMethod method, string url, object body, CancellationToken token, IContractResolver resolver = null)
        {
            try
            {
                using var response = await SendRequest(method, url, body, token, resolver);
                if (!response.IsSuccessStatusCode)
                {
                    return Result.Fail<T>(await ParseError(response), (int)response.StatusCode);
                }

                return Result.Ok(await response.Content.ReadAsJsonAsync<T>(Settings(resolver)));
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is JsonException)
            {
                Logger.Warning($"Request `{method} {url}` failed: {e.Message}");
                return Result.Fail<T>(e);
            }
        }

        private Task<HttpResponseMessage> SendRequest(HttpMethod method, string url, object body, CancellationToken token, IContractResolver resolver)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = body.SerializeContent(resolver);
            }

            return _client.SendAsync(request, token);
        }

        private async Task EnsureSuccess(HttpResponseMessage response, string action)
        {
            if (!response.IsSuccessStatusCode)
            {
                Logger.Error($"{action} failed with status code {response.StatusCode}. Error: {await ParseError(response)}");
                response.EnsureSuccessStatusCode();
            }
        }

        private static JsonSerializerSettings Settings(IContractResolver resolver)
            => resolver == null ? null : new JsonSerializerSettings { ContractResolver = resolver };
    }
}
