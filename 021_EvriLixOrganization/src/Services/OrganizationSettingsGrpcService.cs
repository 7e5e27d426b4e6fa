/*
 * Tells IPC callers whether the current user's organization allows guest sharing, reading the
 * GuestSharing flag from the organization settings service.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Contracts;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.Services
{
    public class OrganizationSettingsGrpcService : IGrpcService<IOrganizationSettingsGrpcService>,
        IGrpcServiceBuilder,
        IOrganizationSettingsGrpcService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IOrganizationSettingsService _organizationSettingsService;

        public OrganizationSettingsGrpcService(ICurrentUser currentUser,
            IOrganizationSettingsService organizationSettingsService)
        {
            _currentUser = currentUser;
            _organizationSettingsService = organizationSettingsService;
        }

        public async Task<Result<bool>> GetOrganizationGuestSharingSetting()
        {
            IUser user = _currentUser.User;
            if (user.OrganizationUser is null)
            {
                // Users outside any organization are reported as allowed, so there is no
                // organization restriction to apply to them.
                return Result.Ok(true);
            }

            Result<Models.OrganizationSettingsResponse> result = 
                await _organizationSettingsService.GetOrganizationSettings(user.OrganizationUser.Organization.UUID);
            if (!result.Success)
            {
                // The settings service's error is not passed on; callers get a failed Result with
                // an empty message.
                return Result.Fail<bool>("");
            }

            return Result.Ok(result.Value.GuestSharing);
        }
    }
}
