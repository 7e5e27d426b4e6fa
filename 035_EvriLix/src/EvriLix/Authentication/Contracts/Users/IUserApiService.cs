/*
 * Declares the user account calls: fetching the current user, its services and all plans as
 * arrays, and logging out either this session or every device.
 */
using EvriLix.Authentication.Models.Get;

namespace EvriLix.Authentication.Contracts.Users;

internal interface IUserApiService
{
    Task<CurrentUserResponse> GetUserSilent(CancellationToken token = default);
    Task<UserServiceResponse[]> GetUserServicesSilent(CancellationToken token = default);
    Task LogoutUser(CancellationToken token = default);
    Task LogoutFromAllDevices(CancellationToken token = default);
    Task<AllPlansResponse[]> GetAllPlans(CancellationToken token = default);
}
