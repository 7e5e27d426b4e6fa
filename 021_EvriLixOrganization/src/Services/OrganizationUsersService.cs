/*
 * Thin wrapper over the organization API client. Each method builds or forwards the request, logs
 * the API error when the call fails, and returns the Result unchanged so callers decide how to
 * handle failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Models.Organization;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;

namespace EvriLix.Organization.Services
{
    public class OrganizationUsersService : IOrganizationUsersService
    {
        private readonly IOrganizationApiClient _organizationApiClient;
        private readonly IMelranexLogger _logger;

        public OrganizationUsersService(IOrganizationApiClient organizationApiClient,
                                        IMelranexLogger logger)
        {
            _organizationApiClient = organizationApiClient;
            _logger = logger;
        }

        public async Task<Result<OrganizationEmailsValidationResponse>> GetOrganizationEmailsValidation(
            Guid? organizationUuid, IEnumerable<string> emails)
        {
            // The UUID may be null and is passed as given. Emails is stored as the caller's
            // enumerable without being copied; B2BLegacyUserEmailValidator passes the dictionary's
            // live Keys view.
            OrganizationEmailsValidationRequest request = new() { Emails = emails, OrganizationUuid = organizationUuid };
            Result<OrganizationEmailsValidationResponse> response =
                await _organizationApiClient.GetOrganizationEmailsValidation(request);
            if (!response.Success)
            {
                _logger.Error("Failed validating org emails via API: " + response.Error);
            }

            return response;
        }

        /// <summary>
        /// As above, failure is only logged here, and the failed Result still reaches the caller.
        /// </summary>
        public async Task<Result<OrganizationUser[]>> GetOrganizationUsers()
        {
            Result<OrganizationUser[]> result = await _organizationApiClient.GetOrganizationUsers();
            if (!result.Success)
            {
                _logger.Error("Failed to get organization users: " + result.Error);
            }

            return result;
        }
    }
}
