/*
 * Gets the user's decision on organization invites and reports inclusion, completion and errors.
 */
using EvriLix.Data.Models.Organization;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationInvitesGrpcService
    {
        Task<OrganizationInviteDecision> GetUserDecisionForInvites(OrganizationInfo[] invites);
        Task HandleUserIncludedInOrganization(string organizationTitle);
        /// <summary>
        /// These two return void, so callers cannot await them.
        /// </summary>
        void HandleOrganizationInvitesProcessed();
        void HandleErrorHappened(string error);
    }
}
