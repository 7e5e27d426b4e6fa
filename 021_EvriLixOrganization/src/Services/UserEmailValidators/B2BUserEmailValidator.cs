/*
 * Adds organization-aware share validations to each email in a map, for users who hold an
 * organization key while the B2B to B2C share feature toggle is on. It fetches the organization
 * settings and the email classification in parallel, fails if either call fails, and then appends
 * ShareValidation entries to the lists already in the caller's map instead of returning new ones.
 * Invited users, non-users, EmailsCalvoTraUsers and users without a key chain always get a
 * NonExistingUser error. Other-organization and B2C emails get warnings when GuestSharing is on
 * and errors when it is off, and same-organization emails get a plain SameOrganization entry
 * either way.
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
using EvriLix.Organization.Properties;

namespace EvriLix.Organization.Services.UserEmailValidators
{
    public class B2BUserEmailValidator : IShareEmailValidator
    {
        private readonly ICurrentUser _currentUser;
        private readonly IOrganizationSettingsService _organizationSettingsService;
        private readonly IOrganizationUsersService _organizationUsersService;
        private readonly IFeatureToggleService _featureToggleService;

        public B2BUserEmailValidator(IOrganizationSettingsService organizationSettingsService,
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
        /// Every email the API returns must already be a key in validationMap, because each bucket
        /// indexes the map directly, and the Dictionary indexer throws KeyNotFoundException for an
        /// unknown key.
        /// </summary>
        public async Task<Result> Validate(Dictionary<string, List<ShareValidation>> validationMap)
        {
            if (!await IsValidatorValid())
            {
                // A disabled validator returns Ok without touching the map, so callers cannot tell
                // a skipped validation from a completed one.
                return Result.Ok();
            }

            var retrieveSettingsTask = _organizationSettingsService.GetOrganizationSettings(_currentUser.User.OrganizationUser.Organization.UUID);
            // The map's keys are the emails sent for classification, and both requests use the
            // UUID of the current user's organization.
            var retrieveEmailsValidationTask = _organizationUsersService.GetOrganizationEmailsValidation(_currentUser.User.OrganizationUser.Organization.UUID, validationMap.Keys);

            // Both requests run concurrently; reading Result afterwards does not block, because
            // WhenAll has already finished both tasks.
            await Task.WhenAll(retrieveSettingsTask, retrieveEmailsValidationTask);
            
            var retrieveSettingsTaskResult = retrieveSettingsTask.Result;
            var retrieveEmailsValidationTaskResult = retrieveEmailsValidationTask.Result;
            if (!retrieveSettingsTaskResult.Success || !retrieveEmailsValidationTaskResult.Success)
            {
                // Failure is returned before any entry is added, so the map stays as the caller
                // gave it.
                return Result.Fail();
            }

            // Non-existing statuses are added before the guest sharing branch, and an email listed
            // in several buckets gets one entry per bucket; for example, an address in both
            // EmailsInvitedToOrganization and EmailsB2C ends up with two validations.
            ValidateNonExisting(validationMap, retrieveEmailsValidationTaskResult.Value);
            
            if (retrieveSettingsTaskResult.Value.GuestSharing)
            {
                ValidateAll(validationMap, retrieveEmailsValidationTaskResult.Value);
            }
            else
            {
                ValidateOnlySameOrganization(validationMap, retrieveEmailsValidationTaskResult.Value);
            }

            return Result.Ok();
        }

        /// <summary>
        /// Short-circuiting means the feature toggle is only queried for users who hold an
        /// organization key.
        /// </summary>
        private async Task<bool> IsValidatorValid()
        {
            return _currentUser.User.OrganizationKey != null &&
                   await _featureToggleService.IsB2BToB2CShareEnabled();
        }

        private static void ValidateAll(Dictionary<string, List<ShareValidation>> validationMap,
                                        OrganizationEmailsValidationResponse emailsValidation)
        {
            // Each warning carries a title resource and a detail resource, while the error
            // variants below leave the detail as an empty string.
            emailsValidation.EmailsBelongToOtherOrganization.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.OtherOrganization, ErrorType.Warning, Properties.Resources.ThisUserIsFromAnotherOrganization, Properties.Resources.YouWillBeSharingOutsideOfYourOrganization)); });
            emailsValidation.EmailsB2C.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.B2CUser, ErrorType.Warning, Properties.Resources.UserNotFromYourOrganization, Properties.Resources.YouWillBeSharingOutsideOfYourOrganization)); });
            emailsValidation.EmailsBelongToOrganization.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.SameOrganization)); });
        }

        /// <summary>
        /// With guest sharing off, any recipient outside the organization, whether in another
        /// organization or B2C, gets an Error entry instead of a warning.
        /// </summary>
        private static void ValidateOnlySameOrganization(Dictionary<string, List<ShareValidation>> validationMap,
                                                         OrganizationEmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsBelongToOtherOrganization.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.OtherOrganization, ErrorType.Error, Properties.Resources.SharingOutsideOrgDisabled, string.Empty)); });
            emailsValidation.EmailsB2C.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.B2CUser, ErrorType.Error, Properties.Resources.SharingOutsideOrgDisabled, string.Empty)); });
            emailsValidation.EmailsBelongToOrganization.ForEach(email => { validationMap[email].Add(new ShareValidation(ShareValidationType.SameOrganization)); });
        }
        
        private static void ValidateNonExisting(Dictionary<string, List<ShareValidation>> validationMap,
                                                OrganizationEmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsInvitedToOrganization.ForEach(email => { validationMap[email].Add(GetNonExistingStatus()); });
            emailsValidation.EmailsInvitedToOtherOrganizations.ForEach(email => { validationMap[email].Add(GetNonExistingStatus()); });
            emailsValidation.EmailsNonUsers.ForEach(email => { validationMap[email].Add(GetNonExistingStatus()); });
            emailsValidation.EmailsCalvoTraUsers.ForEach(email => { validationMap[email].Add(GetNonExistingStatus()); });
            emailsValidation.EmailsUsersNoKeyChain.ForEach(email => { validationMap[email].Add(GetNonExistingStatus()); });
        }

        /// <summary>
        /// A new ShareValidation is built for each email, so no instance is shared between the
        /// lists.
        /// </summary>
        private static ShareValidation GetNonExistingStatus()
        {
            return new ShareValidation(ShareValidationType.NonExistingUser,
                                       ErrorType.Error,
                                       Properties.Resources.B2BToNonExistingShare,
                                       Properties.Resources.B2BToNonExistingShareTooltip);
        }
    }
}
