/*
 * Serves the tray's request for the user's organization groups by returning the groups manager's
 * cached projection in an already completed task. It never refetches, so the answer reflects the
 * last fetch or group notification handled by the manager.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Tray.Contracts.Organizations;

namespace EvriLix.Organization.Services
{
    public class OrganizationGroupsTrayGrpcService : IGrpcService<IOrganizationGroupsTrayGrpcService>,
        IGrpcServiceBuilder,
        IOrganizationGroupsTrayGrpcService
    {
        private readonly IOrganizationGroupsManager _organizationGroupsManager;

        public OrganizationGroupsTrayGrpcService(IOrganizationGroupsManager organizationGroupsManager)
        {
            _organizationGroupsManager = organizationGroupsManager;
        }

        public Task<OrganizationGroup[]> GetUserOrganizationGroups()
        {
            return Task.FromResult(_organizationGroupsManager.GetModifiedGroups());
        }
    }
}
