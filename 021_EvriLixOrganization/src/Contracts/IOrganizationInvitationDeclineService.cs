/*
 * Contract for declining several organizations' invitations in one call, returning an awaitable
 * Result.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationInvitationDeclineService
    {
        Task<Result> DeclineInvitations(Guid[] organizationUuids);
    }
}
