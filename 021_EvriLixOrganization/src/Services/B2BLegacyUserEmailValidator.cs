/*
 * Adds share validation results to a map of recipient emails for a user who belongs to an
 * organization, but only while the B2B-to-B2C sharing toggle is off. Validate requests the
 * organization settings and a server-side classification of the emails concurrently. It then
 * appends ShareValidation entries to each email's list: errors for B2C users and for invited,
 * non-registered or keychain-less recipients. Other-organization emails get a warning or an error
 * depending on guest sharing. The map is changed in place, and the returned Result only reports
 * whether both lookups succeeded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;

namespace EvriLix.Organization.Services
{
    public class B2BLegacyUserEmailValidator : IShareEmailValidator
    {
        private readonly IFeatureToggleService _featureToggleService;
        private readonly ICurrentUser _currentUser;
        private readonly IOrganizationSettingsService _organizationSettingsService;
        private readonly IOrganizationUsersService _organizationUsersService;

        public B2BLegacyUserEmailValidator(IOrganizationSettingsService organizationSettingsService, 
            IOrganizationUsersService organizationUsersService, 
            ICurrentUser currentUser, 
            IFeatureToggleService featureToggleService)
        {
            _organizationSettingsService = organizationSettingsService;
            _organizationUsersService = organizationUsersService;
            _currentUser = currentUser;
            _featureToggleService = featureToggleService;
        }

        /// <summary>
        /// Precondition: every email the API returns in any category must already be a key in
        /// validationMap, or the indexer throws KeyNotFoundException. Emails in no category get
        /// nothing added. Example: {"a": [], "b": []} with guest sharing off, where the API puts
        /// "a" in the organization and "b" in another one. "a" gains a SameOrganization entry, and
        /// "b" gains an OtherOrganization error.
        /// </summary>
        public async Task<Result> Validate(Dictionary<string, List<ShareValidation>> validationMap)
        {
            // When the validator does not apply, it succeeds without adding anything to the map.
            if (!await IsValidatorValid())
            {
                return Result.Ok();
            }

            // Both requests start before either is awaited, so they run concurrently. The
            // organization UUID is read through OrganizationUser, while IsValidatorValid checks
            // only OrganizationKey, so OrganizationUser must be populated whenever the key is set.
            Task<Result<OrganizationSettingsResponse>> retrieveSettingsTask =
                _organizationSettingsService.GetOrganizationSettings(_currentUser.User.OrganizationUser.Organization.UUID);
            Task<Result<OrganizationEmailsValidationResponse>> retrieveEmailsValidationTask =
                _organizationUsersService.GetOrganizationEmailsValidation(_currentUser.User.OrganizationUser.Organization
                    .UUID, validationMap.Keys);

            await Task.WhenAll(retrieveSettingsTask, retrieveEmailsValidationTask);

            // After Task.WhenAll has completed, reading Result does not block.
            Result<OrganizationSettingsResponse> settings = retrieveSettingsTask.Result;
            Result<OrganizationEmailsValidationResponse> emailsValidation = retrieveEmailsValidationTask.Result;

            // Either lookup failing fails the whole validation with an empty message. At this
            // point the map is still unchanged.
            if (!settings.Success || !emailsValidation.Success)
            {
                return Result.Fail("");
            }

            // Non-existing and B2C statuses are appended before the organization ones. An email
            // listed in several categories collects several entries in this order.
            ValidateNonExisting(validationMap, emailsValidation.Value);
            ValidateB2CUsers(validationMap, emailsValidation.Value);

            // Guest sharing only changes how other-organization emails are treated (warning versus
            // error). Same-organization emails get the same entry either way.
            if (settings.Value.GuestSharing)
            {
                ValidateAll(validationMap, emailsValidation.Value);
            }
            else
            {
                ValidateOnlySameOrganization(validationMap, emailsValidation.Value);
            }

            return Result.Ok();
        }

        /// <summary>
        /// True only when the user has an organization key and the B2B-to-B2C share toggle is
        /// disabled.
        /// </summary>
        private async Task<bool> IsValidatorValid()
        {
            return (!(_currentUser.User.OrganizationKey == null)) &&
                   (!await _featureToggleService.IsB2BToB2CShareEnabled());
        }

        private static void ValidateAll(Dictionary<string, List<ShareValidation>> validationMap,
            OrganizationEmailsValidationResponse emailsValidation)
        {
            // With guest sharing on, sharing outside the organization is allowed but flagged as a
            // warning with title and tooltip text.
            emailsValidation.EmailsBelongToOtherOrganization.ForEach(email =>
            {
                validationMap[email].Add(new ShareValidation(ShareValidationType.OtherOrganization, ErrorType.Warning,
                    Properties.Resources.ThisUserIsFromAnotherOrganization,
                    Properties.Resources.YouWillBeSharingOutsideOfYourOrganization));
            });
            emailsValidation.EmailsBelongToOrganization.ForEach(email =>
            {
                validationMap[email].Add(new ShareValidation(ShareValidationType.SameOrganization));
            });
        }

        private static void ValidateOnlySameOrganization(Dictionary<string, List<ShareValidation>> validationMap,
            OrganizationEmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsBelongToOtherOrganization.ForEach(email =>
            {
                // With guest sharing off, the same emails become errors and carry no secondary
                // text.
                validationMap[email].Add(new ShareValidation(ShareValidationType.OtherOrganization, ErrorType.Error,
                    Properties.Resources.SharingOutsideOrgDisabled, string.Empty));
            });
            emailsValidation.EmailsBelongToOrganization.ForEach(email =>
            {
                validationMap[email].Add(new ShareValidation(ShareValidationType.SameOrganization));
            });
        }

        /// <summary>
        /// All five categories (invited here, invited elsewhere, non-users, EmailsCalvoTraUsers,
        /// users without a keychain) map to the same NonExistingUser error.
        /// </summary>
        private static void ValidateNonExisting(Dictionary<string, List<ShareValidation>> validationMap,
            OrganizationEmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsInvitedToOrganization.ForEach(email =>
            {
                validationMap[email].Add(GetNonExistingStatus());
            });
            emailsValidation.EmailsInvitedToOtherOrganizations.ForEach(email =>
            {
                validationMap[email].Add(GetNonExistingStatus());
            });
            emailsValidation.EmailsNonUsers.ForEach(email =>
            {
                validationMap[email].Add(GetNonExistingStatus());
            });
            emailsValidation.EmailsCalvoTraUsers.ForEach(email =>
            {
                validationMap[email].Add(GetNonExistingStatus());
            });
            emailsValidation.EmailsUsersNoKeyChain.ForEach(email =>
            {
                validationMap[email].Add(GetNonExistingStatus());
            });
        }

        private static void ValidateB2CUsers(Dictionary<string, List<ShareValidation>> validationMap,
            OrganizationEmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsB2C.ForEach(email =>
            {
                validationMap[email].Add(new ShareValidation(ShareValidationType.B2CUser, ErrorType.Error,
                    Properties.Resources.CannotShare, Properties.Resources.CannotShareLegacyTooltip));
            });
        }

        /// <summary>
        /// A new instance is built per call, so no two email lists share a ShareValidation object.
        /// </summary>
        private static ShareValidation GetNonExistingStatus()
        {
            return new ShareValidation(ShareValidationType.NonExistingUser, ErrorType.Error,
                Properties.Resources.CannotShare, Properties.Resources.CannotShareLegacyTooltip);
        }
    }
}
