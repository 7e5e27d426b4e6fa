/*
 * Builds a browser link to an account security page and reads the multi-factor authentication
 * status through IApiClient, turning failures into fallback values instead of exceptions.
 * GetCalvoTraUcpUri passes a fixed page URL to GetUrlWithTrustPass. That method tries to attach a
 * trusted pass token and owner id as query parameters. The redirect_uri pointing at the app's
 * evrilix scheme is then added. The class keeps no state besides its two injected dependencies.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Api.Contracts.MultiFactorAuthentication;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.CalvoTra
{
    [AppScope(Scope.Single, false, AppUsing.Yes)]
    public class CalvoTraService
    {
        private readonly IApiClient _apiClient;
        private readonly IMelranexLogger _logger;

        public CalvoTraService(IApiClient apiClient, IMelranexLogger logger)
        {
            _apiClient = apiClient;
            _logger = logger;
        }

        /// <summary>
        /// Never throws: a failed response or any exception gives Unknown, and only the exception is
        /// logged.
        /// </summary>
        public async Task<MultiFactorAuthenticationStatus> GetMultiFactorAuthenticationStatus(
            CancellationToken cancellationToken)
        {
            try
            {
                var response = await _apiClient.GetMultiFactorAuthenticationStatus(cancellationToken);
                return response.Success
                    ? response.Value.Status
                    : MultiFactorAuthenticationStatus.Unknown;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get MFA status", ex, MelranexLoggerScope.System);
                return MultiFactorAuthenticationStatus.Unknown;
            }
        }

        public async Task<Uri> GetCalvoTraUcpUri(CancellationToken cancellationToken)
        {
            const string ucpUrl =
                "https://account.example/account-settings/account-security/" +
                "?utm_source=app_windows" +
                "&utm_medium=app" +
                "&utm_campaign=app_windows_MFA_settings";

            var callbackUri = "evrilix://mfa_finished";

            // redirect_uri is added to whichever URI GetUrlWithTrustPass returns, so the link
            // carries it with or without the token parameters.
            return (await GetUrlWithTrustPass(ucpUrl, cancellationToken))
                .AddNonEmptyParameter("redirect_uri", callbackUri);
        }

        private async Task<Uri> GetUrlWithTrustPass(string initialPageUrl, CancellationToken cancellationToken)
        {
            // Parsed before the try so that the catch below can still return the plain page URI.
            var pageUri = new Uri(initialPageUrl);
            try
            {
                var trustPassResult = await _apiClient.GetTrustedPassToken(cancellationToken);

                if (!trustPassResult.Success)
                {
                    // A failed token request gives back the page without token parameters. Unlike
                    // an exception, it is not logged.
                    return pageUri;
                }

                pageUri = pageUri.AddNonEmptyParameter("trusted_pass_token", trustPassResult.Value.Token);
                // pageUri is reassigned one step at a time, so if this second call throws, the
                // catch returns a URI that already carries the token.
                pageUri = pageUri.AddNonEmptyParameter("owner_id", trustPassResult.Value.OwnerId);
                return pageUri;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get TrustPass url", ex, MelranexLoggerScope.System);
                return pageUri;
            }
        }
    }
}
