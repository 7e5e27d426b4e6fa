/*
 * Wraps the backend sharing endpoints behind IShareApiClient, using one HttpClient taken from the
 * token handler at construction. Most methods serialize a request model, send it, check the status
 * code and deserialize the body. A status that does not match, or any thrown exception, becomes a
 * failed Result carrying a message; DeleteTemporaryUser throws instead. The four share-state
 * changes take a caller-supplied timestamp header and go through the private SendAsync helper,
 * which accepts only 200 OK. GetEmailsValidation alone makes its own timestamp and signs it with
 * the unlocked key chain.
 */
using Newtonsoft.Json;
using EvriLix.Api;
using EvriLix.Api.Utility;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Json;
using EvriLix.Data.Defaults;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.DefaultValues;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Convert = System.Convert;

namespace EvriLix.Share.Api
{
    public class ShareApiClient : ApiClientBase, IShareApiClient
    {
        /// <summary>
        /// Gets a copy of each failure in GetKeysByUserEmail, alongside the base class Logger.
        /// </summary>
        private readonly IBugsnagErrorLogger _bugsnagErrorLogger;
        /// <summary>
        /// Fetched once from the token handler and used by every call; the relative paths from
        /// ShareEndpoints are passed to it as they are.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Supplies the unlocked key chain whose secret bytes sign the email-validation request.
        /// </summary>
        private readonly IKeyChainLockService _keyChainLockService;

        public ShareApiClient(
            ITokenHandler tokenHandler,
            IKeyChainLockService keyChainLockService,
            IMelranexLogger logger,
            IBugsnagErrorLogger bugsnagErrorLogger)
            : base(tokenHandler, logger)
        {
            _client = tokenHandler.GetClient();
            _keyChainLockService = keyChainLockService;
            _bugsnagErrorLogger = bugsnagErrorLogger;
        }

        /// <summary>
        /// Fetches temporary-user links with a GET whose body carries the serialized request. Any
        /// non-2xx status becomes a failed Result with the parsed backend error, and any exception
        /// from sending or deserializing becomes a failed Result with its message.
        /// </summary>
        public async Task<Result<GetLockerLinkResponse[]>> GetLockerLink(GetLockerLinkRequest request)
        {
            try
            {
                using var requestMessage = new HttpRequestMessage(HttpMethod.Get, ShareEndpoints.USERS_TEMP_LINKS)
                {
                    Content = request.SerializeContent()
                };

                using HttpResponseMessage response = await _client.SendAsync(requestMessage);

                if (!response.IsSuccessStatusCode)
                {
                    return Result.Fail<GetLockerLinkResponse[]>(await ParseError(response));
                }

                GetLockerLinkResponse[] shareLockerResponse = await response.Content.ReadAsJsonAsync<GetLockerLinkResponse[]>();
                return Result.Ok(shareLockerResponse);
            }
            catch (Exception exception)
            {
                return Result.Fail<GetLockerLinkResponse[]>(exception.Message);
            }
        }

        /// <summary>
        /// Returns no Result and succeeds only on 204 No Content, so even 200 OK throws
        /// ApiException. Exceptions from sending are not caught and reach the caller.
        /// </summary>
        public async Task DeleteTemporaryUser(DeleteTemporaryUserRequest request)
        {
            using var requestMessage = new HttpRequestMessage(HttpMethod.Delete, ShareEndpoints.USERS_TEMP)
            {
                Content = request.SerializeContent()
            };
            using HttpResponseMessage response = await _client.SendAsync(requestMessage);

            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw new ApiException($"Failed to delete the temporary user. Response doesn't indicate success: {response.StatusCode}");
            }
        }

        /// <summary>
        /// Creates a locker share for a temporary user via POST. Only 201 Created counts as
        /// success, so any other 2xx status is returned as a failure with the parsed backend error.
        /// </summary>
        public async Task<Result<ShareLockerViaLinkResponse>> ShareLockerViaLink(ShareLockerViaLinkRequest request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                using HttpResponseMessage response = await _client.PostAsync(ShareEndpoints.CREATE_TEMP_USER_SHARE, content);

                // These settings, with OriginalBase64Resolver as the contract resolver, are used
                // only to read the success body; error parsing does not use them.
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new OriginalBase64Resolver()
                };

                if (response.StatusCode != HttpStatusCode.Created)
                {
                    return Result.Fail<ShareLockerViaLinkResponse>(await ParseError(response));
                }

                ShareLockerViaLinkResponse tempUserShareResponse = await response.Content.ReadAsJsonAsync<ShareLockerViaLinkResponse>(settings);
                return Result.Ok(tempUserShareResponse);
            }
            catch (Exception exception)
            {
                return Result.Fail<ShareLockerViaLinkResponse>(exception.Message);
            }
        }

        /// <summary>
        /// Sends every share request in one POST body as an array. Success needs exactly 200 OK,
        /// and the body is read with the same OriginalBase64Resolver settings as
        /// ShareLockerViaLink.
        /// </summary>
        public async Task<Result<VaultItemShareResponse>> ShareItem(VaultItemShareRequest[] request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                using var cts = new CancellationTokenSource();
                using HttpResponseMessage response = await _client.PostAsync(ShareEndpoints.ITEM_SHARE, content, cts.Token);

                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new OriginalBase64Resolver()
                };

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return Result.Fail<VaultItemShareResponse>(await ParseError(response));
                }

                VaultItemShareResponse shareResponse = await response.Content.ReadAsJsonAsync<VaultItemShareResponse>(settings);
                return Result.Ok(shareResponse);
            }
            catch (Exception exception)
            {
                return Result.Fail<VaultItemShareResponse>(exception.Message);
            }
        }

        /// <summary>
        /// Posts the acceptance with the caller's timestamp in X-Authorization-Timestamp; the
        /// header is added to the content headers, so it travels with the body. SendAsync does the
        /// status check and treats anything but 200 OK as a failure.
        /// </summary>
        public async Task<Result> AcceptShare(string timestamp, VaultItemAcceptShare request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                content.Headers.Add("X-Authorization-Timestamp", timestamp);

                using var cts = new CancellationTokenSource();
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, ShareEndpoints.ACCEPT_SHARE)
                {
                    Content = content
                };

                return await SendAsync(requestMessage, cts.Token);
            }
            catch (Exception exception)
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>
        /// Same flow as AcceptShare against the reject endpoint; errors in serializing, sending or
        /// cancelling all end in a failed Result with the exception message.
        /// </summary>
        public async Task<Result> RejectShare(string timestamp, VaultItemRejectShare request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                content.Headers.Add("X-Authorization-Timestamp", timestamp);

                using var cts = new CancellationTokenSource();
                var requestMessage = new HttpRequestMessage(HttpMethod.Post, ShareEndpoints.REJECT_SHARE)
                {
                    Content = content
                };

                return await SendAsync(requestMessage, cts.Token);
            }
            catch (Exception exception)
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>
        /// Sends DELETE to the ITEM_SHARE path that ShareItem POSTs to, so only the HTTP method
        /// selects removal; the array lets one request remove several shares.
        /// </summary>
        public async Task<Result> RemoveItem(string timestamp, VaultItemRemoveShare[] request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                content.Headers.Add("X-Authorization-Timestamp", timestamp);
                using var cts = new CancellationTokenSource();
                var requestMessage = new HttpRequestMessage(HttpMethod.Delete, ShareEndpoints.ITEM_SHARE)
                {
                    Content = content
                };
                return await SendAsync(requestMessage, cts.Token);
            }
            catch (Exception exception)
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>
        /// Same shape as RemoveItem, but sent to REMOVE_ALL_SHARES.
        /// </summary>
        public async Task<Result> RemoveAllItemShares(string timestamp, VaultItemRemoveAllShares[] request)
        {
            try
            {
                StringContent content = request.SerializeContent();
                content.Headers.Add("X-Authorization-Timestamp", timestamp);
                using var cts = new CancellationTokenSource();
                var requestMessage = new HttpRequestMessage(HttpMethod.Delete, ShareEndpoints.REMOVE_ALL_SHARES)
                {
                    Content = content
                };
                return await SendAsync(requestMessage, cts.Token);
            }
            catch (Exception exception)
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>
        /// Serves the four timestamped changes: it sends the prepared message, disposes the
        /// response, and turns any status other than 200 OK, including 201 or 204, into a failure
        /// built from ParseError. It catches no exceptions; each caller's catch turns them into a
        /// failed Result.
        /// </summary>
        private async Task<Result> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            using HttpResponseMessage response = await _client.SendAsync(request, token);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return Result.Fail(await ParseError(response));
            }

            return Result.Ok();
        }

        public async Task<Result<VaultItemPendingWithKeys[]>> GetPendingShares(VaultPendingSharesWithKeys data)
        {
            try
            {
                // Builds a query string from the fields of data instead of sending a body.
                string url = UrlQueryBuilder.GetUrlWithParams(ShareEndpoints.ITEMS_SHARES, data);

                // Cancels the GET after Constants.TimeoutTime; the cancellation exception is
                // caught below and returned as a failure.
                using var cts = new CancellationTokenSource(Constants.TimeoutTime);
                using HttpResponseMessage response = await _client.GetAsync(url, cts.Token);
                // Here a non-2xx status throws, so the failure message is the HttpRequestException
                // text and not the backend error parsed from the body.
                response.EnsureSuccessStatusCode();

                var pendingResult = await response.Content.ReadAsJsonAsync<VaultItemPendingWithKeys[]>();
                return Result.Ok(pendingResult);
            }
            catch (Exception exception)
            {
                return Result.Fail<VaultItemPendingWithKeys[]>(exception.Message);
            }
        }

        public async Task<Result<EmailsValidationResponse>> GetEmailsValidation(EmailsValidationRequest urlParams)
        {
            try
            {
                // Current Unix time in whole seconds as a decimal string; the same string is both
                // signed and sent in X-Authorization-Timestamp, so the two always match.
                string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
                // HttpMethod.Get formats as "GET", so for a timestamp string T the signed text is
                // T followed by "GET/v1/users/validate-emails"; the query parameters added below
                // are not part of it.
                string signatureMessage = $"{timestamp}{HttpMethod.Get}/{ShareEndpoints.EMAIL_VALIDATION}";
                byte[] keyChainSecretBytes;
                // The secret bytes are used only inside this using block and are released as soon
                // as the signature exists; keyChainSecretBytes receives the SignData output, and
                // that is what gets sent.
                using (var keyChain = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes())
                {
                    keyChainSecretBytes = MySodium.SignData(signatureMessage.ToBytes(), keyChain.Buffer);
                }

                using var request = new HttpRequestMessage(
                    HttpMethod.Get,
                    UrlQueryBuilder.GetUrlWithParams(ShareEndpoints.EMAIL_VALIDATION, urlParams));

                // Both headers go on the request itself, not on content, because this GET carries
                // no body.
                request.Headers.Add("X-Authorization-Timestamp", timestamp);
                request.Headers.Add("X-Authorization-Action-Signature", Convert.ToBase64String(keyChainSecretBytes));


                var result = await _client.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    return Result.Fail<EmailsValidationResponse>(await ParseError(result));
                }

                var content = await result.Content.ReadAsJsonAsync<EmailsValidationResponse>();
                return Result.Ok(content);
            }
            catch (Exception exception)
            {
                return Result.Fail<EmailsValidationResponse>(exception.Message);
            }
        }

        /// <summary>
        /// Looks up public keys with trust data for the emails in urlParams through a query string,
        /// cancelled after Constants.TimeoutTime.
        /// </summary>
        public async Task<Result<PublicKeysWithTrust[]>> GetKeysByUserEmail(UserKeysByEmailsRequest urlParams)
        {
            try
            {
                using var cts = new CancellationTokenSource(Constants.TimeoutTime);

                using HttpResponseMessage response =
                    await _client.GetAsync(UrlQueryBuilder.GetUrlWithParams(ShareEndpoints.USER_KEYS_BY_EMAIL, urlParams), cts.Token);
                // On failure the status, backend code and backend message go to both Bugsnag and
                // Logger before the parsed message is returned to the caller.
                if (!response.IsSuccessStatusCode)
                {
                    int backendCode = await ParseErrorCode(response);
                    string backendError = await ParseError(response);
                    string logMessage =
                        $"Failed to get keys by user email. Status code: {response.StatusCode}, Backend code: {backendCode}, Backend error message: {backendError}";
                    _bugsnagErrorLogger.Error(new Exception(logMessage));
                    Logger.Error(logMessage);

                    return Result.Fail<PublicKeysWithTrust[]>(await ParseError(response));
                }

                var content = await response.Content.ReadAsJsonAsync<PublicKeysWithTrust[]>();
                return Result.Ok(content);
            }
            catch (Exception exception)
            {
                // Exceptions, timeouts included, are logged in full, but the returned failure
                // carries string.Empty, so callers get no message text.
                Logger.Error("Failed to get keys by user email.", exception);
                _bugsnagErrorLogger.Error(exception);
                return Result.Fail<PublicKeysWithTrust[]>(string.Empty);
            }
        }
    }
}
