/*
 * Adds individual email recipients to a share request. Recipients accepted by
 * RegexHelper.IsValidEmail go to the API in one key lookup. The returned keys become share keys in
 * Keys, and addresses left without a share key become pending shares in Pending. It returns true
 * when no valid email remains or both lists were extended, and false when the lookup fails or an
 * exception is logged.
 */
using System;
using System.Linq;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Keys;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Data.Models.Vault;
using System.Threading.Tasks;

namespace EvriLix.Share.Services.Aggregators
{
    public class UserShareRequestAggregator : IShareRequestAggregator
    {
        private readonly IMelranexLogger _logger;
        private readonly IShareApiClient _shareApiClient;
        private readonly IItemKeyService _itemKeyService;
        private readonly IShareKeysRetriever _shareKeysRetriever;

        public UserShareRequestAggregator(IItemKeyService itemKeyService,
                                          IShareKeysRetriever shareKeysRetriever,
                                          IShareApiClient shareApiClient,
                                          IMelranexLogger logger)
        {
            _itemKeyService = itemKeyService;
            _shareKeysRetriever = shareKeysRetriever;
            _shareApiClient = shareApiClient;
            _logger = logger;
        }

        public async Task<bool> Aggregate(VaultItemShareRequest shareRequest, VaultSharableItem item, string[] recipients)
        {
            try
            {
                var emails = recipients.Where(RegexHelper.IsValidEmail).ToArray();

                if (emails.Length <= 0)
                    return true;

                var request = new UserKeysByEmailsRequest
                {
                    Emails = emails
                };

                Result<PublicKeysWithTrust[]> getKeysResult = await _shareApiClient.GetKeysByUserEmail(request);

                // A failed lookup returns before anything is appended, so the request stays
                // unchanged.
                if (!getKeysResult.Success)
                    return false;

                var shareKeys = await _shareKeysRetriever.GetShareKeys(item, getKeysResult.Value);

                VaultItemPendingShare[] nonExistingUsersShareKeys = _shareKeysRetriever.GetNonExistingUsersShareKeys(
                    item.Id,
                    emails.Where(e => !shareKeys.Any(uk => uk.Email.EqualsIgnoringCase(e))));

                // Keys is appended before Pending. If Pending is null, its AddRange throws after
                // Keys has already grown, and the method returns false.
                shareRequest.Keys.AddRange(shareKeys);
                shareRequest.Pending.AddRange(nonExistingUsersShareKeys);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Unexpected error while aggregating the share request in UserShareRequestAggregator", e);
                return false;
            }
        }
    }
}
