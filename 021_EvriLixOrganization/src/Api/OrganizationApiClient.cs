/*
 * Calls the organization endpoints of the server over the HttpClient supplied by the token handler
 * and turns each outcome into a Result instead of letting exceptions escape. Invite accept and
 * decline post a serialized body. Settings and groups are GET requests that carry a timestamp
 * header and a signature over that timestamp, the method and the path, made with secret bytes from
 * the key chain lock service. Users is a plain GET, and email validation is a POST with a timeout.
 * Failed status codes are turned into error text through the base class's ParseError or
 * ParseErrorCode.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api;
using EvriLix.Api.Utility;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.DefaultValues;
using EvriLix.Organization.Models;
using EvriLix.SystemBase.Utils;
using Newtonsoft.Json;
using EvriLix.Data.Defaults;

namespace EvriLix.Organization.Api
{
    [AppScope(Scope.Client, true, AppUsing.Organization)]
    public class OrganizationApiClient : ApiClientBase, IOrganizationApiClient
    {
        /// <summary>
        /// Taken once from the token handler and reused for every request this instance sends.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Source of the signing secret for the settings and groups requests.
        /// </summary>
        private readonly IKeyChainLockService _keyChainLockService;

        public OrganizationApiClient(ITokenHandler tokenHandler, IKeyChainLockService keyChainLockService, IMelranexLogger logger) : base(
            tokenHandler, logger)
        {
            _client = tokenHandler.GetClient();
            _keyChainLockService = keyChainLockService;
        }

        /// <summary>
        /// Posts the invite to the accept path. A non-success status has its error code parsed from
        /// the body and mapped to a message by ApiErrorResolver, while any exception is logged and
        /// reported as a failure with an empty message.
        /// </summary>
        public async Task<Result> AcceptInvitation(AcceptInvite request)
        {
            try
            {
                var content = HttpClientExtensions.SerializeContent(request);
                using var tokenSource = new CancellationTokenSource();
                using var response = await _client.PostAsync("v1/ecp/invites/accept", content, tokenSource.Token)
                    .ConfigureAwait(false);

                return response.IsSuccessStatusCode
                    ? Result.Ok()
                    : Result.Fail(ApiErrorResolver.GetError(await ParseErrorCode(response).ConfigureAwait(false)));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to process accept organization invitation API call", e);
                return Result.Fail(string.Empty);
            }
        }

        /// <summary>
        /// Same shape as AcceptInvitation, but a non-success status is not parsed. Both it and any
        /// exception yield a failure with an empty message, so callers cannot tell the cause from
        /// the Result.
        /// </summary>
        public async Task<Result> DeclineInvitation(DeclineInvite request)
        {
            try
            {
                var content = HttpClientExtensions.SerializeContent(request);
                using var tokenSource = new CancellationTokenSource();
                using var response = await _client.PostAsync("v1/ecp/invites/decline", content, tokenSource.Token)
                    .ConfigureAwait(false);
                
                return response.IsSuccessStatusCode ? Result.Ok() : Result.Fail(string.Empty);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to process decline organization invitation API call", e);
                return Result.Fail(string.Empty);
            }
        }

        /// <summary>
        /// Fetches settings with a signed GET. The signed string is the Unix-seconds timestamp, the
        /// method name and the path with a leading slash: for timestamp T it is T followed by
        /// "GET/v1/ecp/settings". The query built from urlParams is added only to the request URI
        /// and is not signed.
        /// </summary>
        public async Task<Result<OrganizationSettingsResponse>> GetOrganizationSettings(OrganizationSettingsRequest urlParams)
        {
            try
            {
                // Computed once and used both in the signed string and in the timestamp header, so
                // the two always match.
                string timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                string apiPath = $"{OrganizationEndpoints.ORGANIZATION_SETTINGS}";
                
                string signaturePayloadString = $"{timeStamp}{HttpMethod.Get}/{apiPath}";
                byte[] signature;
                // The secret-bytes holder is disposed as soon as the signature exists, so it is
                // alive only for the signing call.
                using (var signingKey = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes())
                {
                    signature = MySodium.SignData(signaturePayloadString.ToBytes(), signingKey.Buffer);
                }
                
                // GetUrlWithParams adds the request fields to the unsigned path. The request
                // message is disposed when the method returns.
                using var request = new HttpRequestMessage(HttpMethod.Get, apiPath.GetUrlWithParams(urlParams));
                request.Headers.Add("X-Authorization-Timestamp", timeStamp);
                // The raw signature bytes are sent Base64-encoded.
                request.Headers.Add("X-Authorization-Action-Signature", Convert.ToBase64String(signature));
                var response = await _client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    return Result.Fail<OrganizationSettingsResponse>(await ParseError(response).ConfigureAwait(false));
                }

                var jsonResponseData = await response.Content.ReadAsJsonAsync<OrganizationSettingsResponse>().ConfigureAwait(false);
                return Result.Ok(jsonResponseData);
            }
            catch (Exception e)
            {
                // Any exception, including one from signing or deserializing, becomes a failure
                // carrying only its message. Nothing is logged here, unlike the invite methods.
                return Result.Fail<OrganizationSettingsResponse>(e.Message);
            }
        }

        /// <summary>
        /// Plain GET with no timestamp or signature headers. The token source is never cancelled,
        /// so it imposes no timeout of its own.
        /// </summary>
        public async Task<Result<OrganizationUser[]>> GetOrganizationUsers()
        {
            try
            {
                using var tokenSource = new CancellationTokenSource();
                using var request = new HttpRequestMessage(HttpMethod.Get, OrganizationEndpoints.ORGANIZATION_USERS);
                var response = await _client.SendAsync(request, tokenSource.Token);
                
                if (!response.IsSuccessStatusCode)
                {
                    return Result.Fail<OrganizationUser[]>(await ParseError(response).ConfigureAwait(false));
                }
                var jsonResponseData = await response.Content.ReadAsJsonAsync<OrganizationUser[]>().ConfigureAwait(false);
                return Result.Ok(jsonResponseData);
            }
            catch (Exception e)
            {
                return Result.Fail<OrganizationUser[]>(e.Message);
            }
        }

        /// <summary>
        /// Posts the email list with a timestamp header but no signature. The header is added to
        /// the content headers, so it travels with the body. The call is cancelled once
        /// Constants.TimeoutTime elapses, and that cancellation is caught below as a failed Result.
        /// </summary>
        public async Task<Result<OrganizationEmailsValidationResponse>> GetOrganizationEmailsValidation(OrganizationEmailsValidationRequest requestBody)
        {
            try
            {
                var timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                
                var payload = HttpClientExtensions.SerializeContent(requestBody);
                payload.Headers.Add("X-Authorization-Timestamp", timeStamp);
                
                using var tokenSource = new CancellationTokenSource(Constants.TimeoutTime);
                using var response = await _client.PostAsync(OrganizationEndpoints.ORGANIZATION_EMAILS_VALIDATION, payload, tokenSource.Token);
                
                if (response.IsSuccessStatusCode)
                {
                    var jsonResponseData = await response.Content.ReadAsJsonAsync<OrganizationEmailsValidationResponse>().ConfigureAwait(false);
                    return Result.Ok(jsonResponseData);
                }

                return Result.Fail<OrganizationEmailsValidationResponse>(await ParseError(response).ConfigureAwait(false));
            }
            catch (Exception e)
            {
                return Result.Fail<OrganizationEmailsValidationResponse>(e.Message);
            }
        }

        /// <summary>
        /// Mirrors GetOrganizationSettings with the groups path, so for timestamp T the signed
        /// string is T followed by "GET/v1/ecp/users/items/groups". The query from urlParams stays
        /// unsigned.
        /// </summary>
        public async Task<Result<OrganizationGroupsResponse>> GetOrganizationGroups(OrganizationGroupsRequest urlParams)
        {
            try
            {
                string timeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                string apiPath = $"{OrganizationEndpoints.ORGANIZATION_GROUPS}";
                
                string signaturePayloadString = $"{timeStamp}{HttpMethod.Get}/{apiPath}";
                
                byte[] signature;
                using (var signingKey = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes())
                {
                    signature = MySodium.SignData(signaturePayloadString.ToBytes(), signingKey.Buffer);
                }
                
                using var request = new HttpRequestMessage(HttpMethod.Get, apiPath.GetUrlWithParams(urlParams));
                request.Headers.Add("X-Authorization-Timestamp", timeStamp);
                request.Headers.Add("X-Authorization-Action-Signature", Convert.ToBase64String(signature));

                var response = await _client.SendAsync(request);

                if (!response.IsSuccessStatusCode)
                {
                    return Result.Fail<OrganizationGroupsResponse>(await ParseError(response).ConfigureAwait(false));
                }

                // The body holds one page of groups with page and pages counters. Only the page
                // the server returns is read, and no further pages are requested.
                var jsonResponseData = await response.Content.ReadAsJsonAsync<OrganizationGroupsResponse>().ConfigureAwait(false);
                return Result.Ok(jsonResponseData);
            }
            catch (Exception e)
            {
                return Result.Fail<OrganizationGroupsResponse>(e.Message);
            }
        }
    }
}
