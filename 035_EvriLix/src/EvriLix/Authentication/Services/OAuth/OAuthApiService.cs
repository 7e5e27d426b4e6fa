/*
 * Sends the two JSON POSTs of the OAuth handshake through the silent HTTP client. The first starts
 * a login and returns a LoginResponse. The second exchanges a token request for a TokenResponse.
 * Each call serializes the request, throws via EnsureSuccessStatusCodeWithErrorBody on a
 * non-success status, and deserializes the body.
 */
using EvriLix.Authentication.Contracts.OAuth;
using EvriLix.Authentication.Models.Oauth;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Authentication.Services.OAuth;

internal class OAuthApiService: IOAuthApiService
{
	private readonly BackendHttpClientSilent _httpClientSilent;

	public OAuthApiService(BackendHttpClientSilent httpClientSilent)
	{
		_httpClientSilent = httpClientSilent;
	}

	public async Task<LoginResponse> InitiateOAuthFlow(LoginRequest loginRequest, CancellationToken cancellationToken = default)
	{
		var jsonBody = await loginRequest.FromObjectToJson(cancellationToken: cancellationToken);

		using var response = await _httpClientSilent.PostAsync(
			"v1/users/oauth/login",
			new StringContent(jsonBody, new System.Net.Http.Headers.MediaTypeHeaderValue("application/json")),
			cancellationToken);

		await response.EnsureSuccessStatusCodeWithErrorBody();
		return await response.Content.FromJsonToObject<LoginResponse>(cancellationToken: cancellationToken);
	}

	public async Task<TokenResponse> GetToken(TokenRequest tokenRequest, CancellationToken cancellationToken = default)
	{
		var jsonBody = await tokenRequest.FromObjectToJson(cancellationToken: cancellationToken);

		// The token exchange uses the v2 path, while starting the login uses v1.
		using var response = await _httpClientSilent.PostAsync(
			"v2/users/oauth/token",
			new StringContent(jsonBody, new System.Net.Http.Headers.MediaTypeHeaderValue("application/json")),
			cancellationToken);

		await response.EnsureSuccessStatusCodeWithErrorBody();
		return await response.Content.FromJsonToObject<TokenResponse>(cancellationToken: cancellationToken);
	}
}
