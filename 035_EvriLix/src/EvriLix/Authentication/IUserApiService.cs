/*
 * Declares the user account calls: reading the current user, their services and all plans, and
 * logging out on this device or on every device.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Authentication;

internal interface IUserApiService
{
    public Task<CurrentUserResponse> GetUserSilent(CancellationToken token = default);

    public Task<UserServiceResponse[]> GetUserServicesSilent(CancellationToken token = default);

    public Task LogoutUser(CancellationToken token = default);

    public Task LogoutFromAllDevices(CancellationToken token = default);

    public Task<AllPlansResponse[]> GetAllPlans(CancellationToken token = default);
}
