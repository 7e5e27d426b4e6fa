/*
 * Contract for two organization user lookups. One validates a set of emails against an
 * organization whose identifier may be null, and the other lists the organization's users; each is
 * wrapped in a Result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using EvriLix.Data.Models.Organization;
using EvriLix.Core.Functional;
using EvriLix.Organization.Models;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationUsersService
    {
        Task<Result<OrganizationEmailsValidationResponse>> GetOrganizationEmailsValidation(Guid? organizationUuid, IEnumerable<string> emails);
        Task<Result<OrganizationUser[]>> GetOrganizationUsers();
    }
}
