/*
 * Checks the e-mail addresses a private account wants to share with, and tags each address with
 * popover validations. The check runs only when the current user has no organization key;
 * otherwise Validate returns Ok and leaves the map untouched. The map's keys go to the share API
 * in one request. Each address in the response lists gets validations added to its own list in the
 * map, which the caller keeps. The call order (non-existing, organization, private) is the order
 * the entries appear when an address falls into several categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Share.Properties;

namespace EvriLix.Share.Services
{
    public class B2CUserEmailValidator : IShareEmailValidator
    {
        private readonly IMelranexLogger _logger;
        private readonly ICurrentUser _currentUser;
        private readonly IShareApiClient _apiClient;

        public B2CUserEmailValidator(ICurrentUser currentUser, IShareApiClient apiClient, IMelranexLogger logger)
        {
            _currentUser = currentUser;
            _apiClient = apiClient;
            _logger = logger;
        }

        public async Task<Result> Validate(Dictionary<string, List<ShareValidation>> validationMap)
        {
            // Organization accounts get Ok back at once, with no API call and no entries added.
            if (!IsValidatorValid()) return Result.Ok();

            // Every key of the map is sent, so the map must already hold one list per recipient
            // address.
            var emailsValidationResult = await _apiClient.GetEmailsValidation(new EmailsValidationRequest
            {
                Emails = validationMap.Keys.ToArray()
            });

            if (!emailsValidationResult.Success)
            {
                _logger.Error($"Failed getting B2C email validations. {emailsValidationResult.Error}");
                // The failure has an empty message; the cause goes only to the log, and the map is
                // left unchanged.
                return Result.Fail("");
            }

            var emailsValidation = emailsValidationResult.Value;
            ValidateNonExisting(validationMap, emailsValidation);
            ValidateOrganizationUsers(validationMap, emailsValidation);
            ValidateB2C(validationMap, emailsValidation);
            
            return Result.Ok();
        }

        private bool IsValidatorValid()
        {
            // True only when the signed-in user has no organization key.
            return _currentUser.User.OrganizationKey == null;
        }

        private static void ValidateB2C(Dictionary<string, List<ShareValidation>> validationMap, EmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsB2C.ForEach(email =>
            {
                // The indexer throws KeyNotFoundException for any returned address that is not a
                // key in the map, so the response must echo the requested addresses exactly.
                validationMap[email].Add(new ShareValidation(ShareValidationType.B2CUser));
            });
        }

        /// <summary>
        /// Non-users, Melranex account users and users without a keychain all get the same
        /// invite-to-join validation.
        /// </summary>
        private static void ValidateNonExisting(
            Dictionary<string, List<ShareValidation>> validationMap,
            EmailsValidationResponse emailsValidation)
        {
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

        private static void ValidateOrganizationUsers(
            Dictionary<string, List<ShareValidation>> validationMap,
            EmailsValidationResponse emailsValidation)
        {
            emailsValidation.EmailsB2B.ForEach(email =>
            {
                validationMap[email].Add(new ShareValidation(
                    type: ShareValidationType.OtherOrganization,
                    errorType: ErrorType.PopOver,
                    title: Properties.Resources.UserFromAnOrganization,
                    body: Properties.Resources.ShareWithBusinessUser
                ));
            });
        }

        /// <summary>
        /// Each call builds a new instance, so no two address lists share a validation object.
        /// </summary>
        private static ShareValidation GetNonExistingStatus()
        {
            return new ShareValidation(
                type: ShareValidationType.NonExistingUser,
                errorType: ErrorType.PopOver,
                title: Properties.Resources.PersonDoesntUseEvriLix,
                body: Properties.Resources.InviteToJoinEvriLix
            );
        }
    }
}
