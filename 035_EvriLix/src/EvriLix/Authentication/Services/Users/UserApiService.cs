/*
 * Wraps the backend user endpoints: it fetches the current user, the user's services and all
 * plans, and it logs out the current session or all devices. Every request goes through
 * BackendHttpClientSilent. Each one throws on a non-success status before any body is read, so
 * callers get either parsed JSON or an exception.
 */
using System.Net.Http.Json;
using System.Text.Json;
using EvriLix.Authentication.Contracts.Users;
using EvriLix.Authentication.Models.Get;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared;

namespace EvriLix.Authentication.Services.Users;

internal class UserApiService : IUserApiService {
    private readonly BackendHttpClientSilent _httpClientSilent;

    public UserApiService(BackendHttpClientSilent httpClientSilent) {
        _httpClientSilent = httpClientSilent;
    }

    public async Task<CurrentUserResponse> GetUserSilent(CancellationToken token = default) {
        // The response is disposed when the method returns, after its content has been
        // deserialized.
        using var response = await _httpClientSilent.GetAsync("v2/users/current", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<CurrentUserResponse>(cancellationToken: token);
    }

    public async Task<UserServiceResponse[]> GetUserServicesSilent(CancellationToken token = default) {
        using var response = await _httpClientSilent.GetAsync("v1/users/services", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<UserServiceResponse[]>(cancellationToken: token);
    }

    public async Task<AllPlansResponse[]> GetAllPlans(CancellationToken token = default) {
        using var response = await _httpClientSilent.GetAsync("v2/plans", cancellationToken: token);
        await response.EnsureSuccessStatusCodeWithErrorBody();

        return await response.Content.FromJsonToObject<AllPlansResponse[]>(cancellationToken: token);
    }

    public async Task LogoutUser(CancellationToken token = default) {
        // Logout posts with no body and returns nothing; success shows only as the absence of an
        // exception.
        using var response = await _httpClientSilent.PostAsync("v1/users/oauth/logout", null, token);

        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task LogoutFromAllDevices(CancellationToken token = default) {
        // Same pattern as LogoutUser, against the endpoint that clears tokens on all devices.
        using var response = await _httpClientSilent.PostAsync("v1/users/tokens/clear", null, token);

        await response.EnsureSuccessStatusCodeWithErrorBody();
    }
}
