/*
 * Adds group recipients to a share request. Recipients that equal the title of one of the
 * organization's user groups select that group. Share keys for the selected groups are appended to
 * the request's Keys list. It returns true when no group matches or keys were added, and false
 * after logging any exception.
 */
using System;
using System.Linq;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using System.Threading.Tasks;

namespace EvriLix.Share.Services.Aggregators
{
    public class GroupShareRequestAggregator : IShareRequestAggregator
    {
        private readonly IMelranexLogger _logger;
        private readonly IOrganizationGroupsManager _organizationGroupsManager;
        private readonly IShareKeysRetriever _shareKeysRetriever;

        public GroupShareRequestAggregator(IOrganizationGroupsManager organizationGroupsManager,
                                           IShareKeysRetriever shareKeysRetriever,
                                           IMelranexLogger logger)
        {
            _organizationGroupsManager = organizationGroupsManager;
            _shareKeysRetriever = shareKeysRetriever;
            _logger = logger;
        }

        public async Task<bool> Aggregate(VaultItemShareRequest shareRequest, VaultSharableItem item, string[] recipients)
        {
            try
            {
                var groups = _organizationGroupsManager.UserGroups.Where(g => recipients.Any(r => g.ItemDetails.Title.Equals(r)))
                                                                  .ToArray();

                if (groups.Length <= 0)
                    return true;

                // Keys are fetched only for the matched groups. A null Keys list makes the
                // following AddRange throw, which is caught and turned into false.
                var shareKeys = await _shareKeysRetriever.GetShareKeys(item, groups);
                shareRequest.Keys.AddRange(shareKeys);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Unexpected error while aggregating the share request in GroupShareRequestAggregator", e);
                return false;
            }
        }
    }
}
