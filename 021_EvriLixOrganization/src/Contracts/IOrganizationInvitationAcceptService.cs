/*
 * Contract for accepting one organization's invitation, identified by Guid, returning an awaitable
 * Result.
 */
using EvriLix.Core.Functional;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationInvitationAcceptService
    {
        System.Threading.Tasks.Task<EvriLix.Core.Functional.Result> AcceptInvitation(System.Guid organizationUuid);
    }
}
