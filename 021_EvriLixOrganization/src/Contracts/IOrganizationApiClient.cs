/*
 * Contract for the organization API calls. Every method reports success or failure through a
 * Result, and all but the invite calls return the parsed response body on success.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Models.Organization;
using EvriLix.Organization.Models;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationApiClient
    {
        Task<Result> AcceptInvitation(AcceptInvite request);
        Task<Result> DeclineInvitation(DeclineInvite request);
        Task<Result<OrganizationSettingsResponse>> GetOrganizationSettings(OrganizationSettingsRequest urlParams);
        Task<Result<OrganizationGroupsResponse>> GetOrganizationGroups(OrganizationGroupsRequest urlParams);
        Task<Result<OrganizationUser[]>> GetOrganizationUsers();
        Task<Result<OrganizationEmailsValidationResponse>> GetOrganizationEmailsValidation(OrganizationEmailsValidationRequest requestBody);
    }
}
