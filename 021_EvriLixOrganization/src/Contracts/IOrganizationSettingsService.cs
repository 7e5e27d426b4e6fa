/*
 * Contract for getting an organization's settings by its identifier, wrapped in a Result carrying
 * the response or a failure.
 */
using System.Threading.Tasks;
using System;
using EvriLix.Organization.Models;
using EvriLix.Core.Functional;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationSettingsService
    {
        Task<Result<OrganizationSettingsResponse>> GetOrganizationSettings(Guid organizationUuid);
    }
}
