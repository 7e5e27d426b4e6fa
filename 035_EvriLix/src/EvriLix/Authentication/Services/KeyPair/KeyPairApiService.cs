/*
 * Calls the backend's user identity endpoints through the silent HTTP client. It lists the user's
 * identities with a GET, creates one with a POST, and updates one with a PUT that carries a
 * timestamp header. Each call first serializes any request body to JSON. It then checks the status
 * with EnsureSuccessStatusCodeWithErrorBody, so a non-success response throws before any body is
 * read, and finally deserializes the response. Listing and creating use the v2 path and both
 * return the full identity array, while updating uses the v3 path and returns nothing.
 */
using System.Net.Http.Headers;
using EvriLix.Authentication.Contracts.KeyPair;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.Authentication.Services.KeyPair;

internal class KeyPairApiService : IKeyPairApiService
{
	private readonly BackendHttpClientSilent _httpClientSilent;

	public KeyPairApiService(BackendHttpClientSilent httpClientSilent)
	{
		_httpClientSilent = httpClientSilent;
	}

	public async Task<VaultIdentityResponse[]> GetUserIdentitiesSilent(CancellationToken token = default)
	{
		using var response = await _httpClientSilent.GetAsync("v2/users/identities", token);

		await response.EnsureSuccessStatusCodeWithErrorBody();
		return await response.Content.FromJsonToObject<VaultIdentityResponse[]>(cancellationToken: token);
	}

	public async Task<VaultIdentityResponse[]> CreateUserIdentity(
		VaultIdentityRequest identity,
		CancellationToken token = default
	)
	{
		var jsonBody = await identity.FromObjectToJson(cancellationToken: token);
		using var content = new StringContent(jsonBody, new MediaTypeHeaderValue("application/json"));

		// The POST returns the same array shape as the GET, not just the newly created identity.
		using var response = await _httpClientSilent.PostAsync("v2/users/identities", content, token);

		await response.EnsureSuccessStatusCodeWithErrorBody();
		return await response.Content.FromJsonToObject<VaultIdentityResponse[]>(cancellationToken: token);
	}

	public async Task UpdateUserIdentity(
		VaultIdentityUpdateRequest identity,
		DateTimeOffset dateOffset,
		CancellationToken token = default
	)
	{
		var jsonBody = await identity.FromObjectToJson(cancellationToken: token);

		using var message = new HttpRequestMessage(HttpMethod.Put, "v3/users/identities");
		message.Content = new StringContent(jsonBody, new MediaTypeHeaderValue("application/json"));
		// The header carries whole seconds since the Unix epoch, so an offset 90 seconds after the
		// epoch is sent as "90".
		message.Headers.Add("X-Authorization-Timestamp", dateOffset.ToUnixTimeSeconds().ToString());

		using var response = await _httpClientSilent.SendAsync(message, token);
		await response.EnsureSuccessStatusCodeWithErrorBody();
	}
}
