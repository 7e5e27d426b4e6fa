/*
 * Three asynchronous hooks for organization invitations: show a window listing the invites, handle
 * inclusion in an organization given its title, and handle the invites having been processed.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationRequestService
    {
        Task ShowOrganizationInvitesWindow(OrganizationInfo[] invites);
        Task HandleUserIncludedInOrganization(string organizationTitle);
        Task HandleOrganizationInvitesProcessed();
    }
}
