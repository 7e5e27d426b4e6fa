/*
 * Wraps the backend's silent HTTP client for user-related endpoints. Each GET reads one resource
 * and deserializes its JSON body into the matching response type. The two POSTs send no body and
 * only check the status. Every method runs the status check before it reads the body or returns.
 */
using EvriLix.Shared;
using EvriLix.Shared.Core;

namespace EvriLix.Authentication;

internal class UserApiService(BackendHttpClientSilent httpClientSilent) : IUserApiService
{
    public async Task<CurrentUserResponse> GetUserSilent(CancellationToken token = default)
    {
        // The response is disposed when the method returns, which happens after the body has been
        // deserialized.
        using var response = await httpClientSilent.GetAsync("v2/users/current", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<CurrentUserResponse>(cancellationToken: token);
    }

    /// <summary>
    /// UserSubscriptionService picks the premium service entry out of this array.
    /// </summary>
    public async Task<UserServiceResponse[]> GetUserServicesSilent(CancellationToken token = default)
    {
        using var response = await httpClientSilent.GetAsync("v1/users/services", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<UserServiceResponse[]>(cancellationToken: token);
    }

    public async Task<AllPlansResponse[]> GetAllPlans(CancellationToken token = default)
    {
        using var response = await httpClientSilent.GetAsync("v2/plans", token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
        return await response.Content.FromJsonToObject<AllPlansResponse[]>(cancellationToken: token);
    }

    public async Task LogoutUser(CancellationToken token = default)
    {
        // The null content means the POST carries no body; only the status is checked.
        using var response = await httpClientSilent.PostAsync("v1/users/oauth/logout", null, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }

    public async Task LogoutFromAllDevices(CancellationToken token = default)
    {
        // Only the server side is affected; locally stored tokens are left as they are.
        using var response = await httpClientSilent.PostAsync("v1/users/tokens/clear", null, token);
        await response.EnsureSuccessStatusCodeWithErrorBody();
    }
}
