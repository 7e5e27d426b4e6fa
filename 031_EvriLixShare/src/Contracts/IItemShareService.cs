/*
 * Declares the asynchronous contract for sharing an item by email: creating shares, listing
 * pending ones, accepting or rejecting them, removing some or all shares, and validating emails
 * against an optional organization. Shared users are returned as NotificationItem values under the
 * ItemShareUser alias. Seven operations return Result or Result<T>, while the pending, rejected,
 * accepted and removed lookups return plain collections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Share.Models;
using ItemShareUser = EvriLix.Data.Config.NotificationItem;
using OrganizationEmailsValidationApiResponse = EvriLix.Organization.Models.OrganizationEmailsValidationResponse;

namespace EvriLix.Share.Contracts
{
    public interface IItemShareService
    {
        Task<Result<IEnumerable<ItemShareUser>>> Share(Recent shareLocker, IList<string> emails);

        Task<List<ItemShareUser>> GetPendingItems();

        Task<Result> AcceptShare(Guid itemId);

        Task<Result> RejectShare(Guid itemId);

        Task<Result<OrganizationEmailsValidationApiResponse>> GetOrganizationEmailsValidation(Guid? organizationUuid, IEnumerable<string> emails);
        /// <summary>
        /// Pending shares to remove can be selected both by Guid key ids and by strings, alongside
        /// the item's existing shares.
        /// </summary>
        Task<Result> RemoveShare(Guid itemId, IEnumerable<Guid> pendingKeyIdsToRemove, IEnumerable<string> pendingSharesToRemove);
        Task<Result> RemoveAllShares(Guid itemId);

        Task<Result<IEnumerable<ItemShareUser>>> GetSharesList(Guid itemId, string lockerName);
        /// <summary>
        /// Rejected and accepted lookups take Guids paired with strings, whereas the removed lookup
        /// below takes Guids only.
        /// </summary>
        Task<IEnumerable<ItemShareUser>> GetRejectedList(IDictionary<Guid, string> rejectedList);
        Task<IEnumerable<ItemShareUser>> GetAcceptedList(IDictionary<Guid, string> acceptedList);
        Task<IEnumerable<ItemShareUser>> GetRemovedList(List<Guid> removedList);
    }
}
