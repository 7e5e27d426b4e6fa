/*
 * Declines invitations for several organization ids in one call and returns a Result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts {
    public interface IOrganizationInvitationDeclineService {
        Task<Result> DeclineInvitations(Guid[] organizationUuids);
    }
}
