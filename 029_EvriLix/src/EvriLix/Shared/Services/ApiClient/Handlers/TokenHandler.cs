using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;

namespace EvriLix.Shared.Services.ApiClient.Handlers
{
    /// <summary>
    /// Attaches the bearer token and retries once on 401, after renewal or after another caller
    /// already changed the token.
    /// </summary>
    public class TokenHandler : DelegatingHandler
    {
        private readonly ITokenRenewService _tokenRenewService;
        private readonly ITokenProvider _tokenProvider;

        public TokenHandler(ITokenRenewService tokenRenewService, ITokenProvider tokenProvider)
        {
            _tokenRenewService = tokenRenewService;
            _tokenProvider = tokenProvider;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Set the auth header with the current AccessToken.
            var currentAccessToken = _tokenProvider.AccessToken;
            if (!string.IsNullOrWhiteSpace(currentAccessToken))
            {
                // With no token the request goes out without an Authorization header.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", $"token:{currentAccessToken}");
            }

            // Perform the actual request.
            var response = await base.SendAsync(request, cancellationToken);

            // Postconditions that should result in the renewal being considered successful:
            // - The renewal was necessary.
            // - It did not get cancelled.
            var hasToken = !string.IsNullOrEmpty(_tokenProvider.AccessToken);

            // - The token has changed (Because some other process renewed it before us).
            var tokenChanged = currentAccessToken != _tokenProvider.AccessToken;

            // - The request failed because the token did expire.
            if (response.StatusCode == HttpStatusCode.Unauthorized && hasToken &&
                (tokenChanged || await _tokenRenewService.TryRenewToken(cancellationToken)))
            {
                // Replace the header.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", $"token:{_tokenProvider.AccessToken}");

                // Re-send the request.
                response = await base.SendAsync(request, cancellationToken);
            }

            // At most one re-send is made; a second 401 is returned as is.
            return response;
        }
    }
}
