/*
 * Accepts one organization's invitation by its id and returns a Result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationInvitationAcceptService
    {
        Task<Result> AcceptInvitation(Guid organizationUuid);
    }
}
