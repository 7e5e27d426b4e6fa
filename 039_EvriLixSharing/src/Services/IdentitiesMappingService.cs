/*
 * Asks the backend over HTTP to translate between user identity GUIDs and emails, and to check
 * which emails exist in b2c. Each method builds a query string that repeats an array-style field
 * once per value, sends a GET through the shared BackendHttpClient and stops on a non-success
 * status with the error body. It then deserializes the JSON and reshapes it into a dictionary.
 * Empty inputs return an empty dictionary without any request.
 */
using System.Text;
using System.Text.Json;
using System.Web;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;
using EvriLix.Sharing.Models;

namespace EvriLix.Sharing.Services;

internal class IdentitiesMappingService(
	BackendHttpClient httpClient
) : IIdentitiesMappingService, EvriLix.Shared.Contracts.IIdentitiesMappingService {
	private readonly BackendHttpClient _httpClient = httpClient;

	/// <returns>Total User Identities mapped to Email</returns>
	public async Task<Dictionary<Guid, string>> MapUserIdentitiesToEmails(Guid[] identities, CancellationToken token = default) {
		// An empty array would produce a lone "identityIds[]=" parameter, so it returns early
		// instead.
		if (identities.Length == 0) {
			return [];
		}

		const string arrayFieldName = "identityIds[]";
		string arrayEncoded = HttpUtility.UrlEncode(arrayFieldName, Encoding.UTF8);

		// The encoded field name is repeated before every value. For two GUIDs a and b this gives
		// "identityIds%5b%5d=a&identityIds%5b%5d=b".
		string queryParams = $"{arrayEncoded}=" + string.Join($"&{arrayEncoded}=", identities.Select(i => HttpUtility.UrlEncode(i.ToString(), Encoding.UTF8)));

		string uri = $"v1/users/identities/map?{queryParams}";

		using HttpResponseMessage response = await _httpClient.GetAsync(uri, token);
		await response.EnsureSuccessStatusCodeWithErrorBody();

		var mapped = await response.Content.FromJsonToObject<Dictionary<long, MappedIdentityResponse>>(null, token);

		// The long keys of the response are dropped and only the values are kept. A duplicate
		// IdentityId in the response makes ToDictionary throw.
		return mapped.Values.ToDictionary(r => r.IdentityId, r => r.Email);
	}

	/// <summary>
	/// Returns V2 user Identities for each email
	/// </summary>
	/// <returns>Mapped email to Identity</returns>
	public async Task<Dictionary<string, Guid>> MapIdentitiesByEmails(string[] emails, CancellationToken token = default) {
		if (emails.Length == 0) {
			return [];
		}

		const string arrayFieldName = "emails[]";
		string arrayEncoded = HttpUtility.UrlEncode(arrayFieldName, Encoding.UTF8);

		string queryParams = $"{arrayEncoded}=" + string.Join($"&{arrayEncoded}=", emails.Select(e => HttpUtility.UrlEncode(e, Encoding.UTF8)));

		string uri = $"v2/users/identities/trust/keys?{queryParams}";

		using HttpResponseMessage response = await _httpClient.GetAsync(uri, token);
		await response.EnsureSuccessStatusCodeWithErrorBody();

		var mapped = await response.Content.FromJsonToObject<MappedIdentityResponse[]>(null, token);

		// A duplicate email in the response array makes ToDictionary throw.
		return mapped.ToDictionary(r => r.Email, r => r.IdentityId);
	}

	/// <summary>
	/// Validates emails and returns a dictionary with the email and a boolean indicating if the email exists in b2c
	/// </summary>
	public async Task<Dictionary<string, bool>> ValidateEmails(string[] emails, CancellationToken token = default) {
		if (emails.Length == 0) {
			return [];
		}

		const string arrayFieldName = "emails[]";
		string arrayEncoded = HttpUtility.UrlEncode(arrayFieldName, Encoding.UTF8);

		string queryParams = $"{arrayEncoded}=" + string.Join($"&{arrayEncoded}=", emails.Select(e => HttpUtility.UrlEncode(e, Encoding.UTF8)));

		string uri = $"/v1/users/validate-emails?{queryParams}";

		using HttpResponseMessage response = await _httpClient.GetAsync(uri, token);
		await response.EnsureSuccessStatusCodeWithErrorBody();

		ValidateEmailsResponse lists = await response.Content.FromJsonToObject<ValidateEmailsResponse>(null, token);

		// The result is keyed by the caller's emails rather than by the response. Emails missing
		// from EmailsB2c map to false, and a repeated input email makes ToDictionary throw.
		return emails.ToDictionary(e => e, e => lists.EmailsB2c.Contains(e));
	}
}
