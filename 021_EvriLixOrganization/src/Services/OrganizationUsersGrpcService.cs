/*
 * Exposes the organization's user list to IPC callers by delegating to the organization users
 * service and returning the plain array.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Models.Organization;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.Services
{
    public class OrganizationUsersGrpcService : IGrpcService<IOrganizationUsersGrpcService>,
        IGrpcServiceBuilder,
        IOrganizationUsersGrpcService
    {
        private readonly IOrganizationUsersService _organizationUsersService;

        public OrganizationUsersGrpcService(IOrganizationUsersService organizationUsersService)
        {
            _organizationUsersService = organizationUsersService;
        }
        
        public async Task<OrganizationUser[]> GetUserOrganizationUsers()
        {
            // Failures are logged inside OrganizationUsersService.GetOrganizationUsers before the
            // value is unwrapped here.
            return (await _organizationUsersService.GetOrganizationUsers()).Value;
        }
    }
}
