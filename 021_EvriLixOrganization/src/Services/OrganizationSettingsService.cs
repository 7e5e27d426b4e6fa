/*
 * Wraps the organization settings API call: it builds the request from the UUID, logs any failure
 * together with its error, and returns the API result unchanged, so callers such as
 * B2BUserEmailValidator check Success themselves.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;

namespace EvriLix.Organization.Services
{
    public class OrganizationSettingsService: IOrganizationSettingsService
    {
        private readonly IOrganizationApiClient _organizationApiClient;
        private readonly IMelranexLogger _logger;

        public OrganizationSettingsService(IOrganizationApiClient organizationApiClient, IMelranexLogger logger)
        {
            _organizationApiClient = organizationApiClient;
            _logger = logger;
        }

        public async Task<Result<OrganizationSettingsResponse>> GetOrganizationSettings(Guid organizationUuid)
        {
            var request = new OrganizationSettingsRequest {OrganizationUuid = organizationUuid};
            var apiResult = await _organizationApiClient.GetOrganizationSettings(request);

            if (!apiResult.Success)
            {
                // Logging only; the failed result still goes back to the caller rather than being
                // replaced or thrown.
                _logger.Error($"Failed getting organization settings. {apiResult.Error}");
            }

            return apiResult;
        }
    }
}
