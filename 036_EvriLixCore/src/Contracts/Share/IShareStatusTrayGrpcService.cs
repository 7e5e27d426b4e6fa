/*
 * Declares async share-status queries, most of them wrapped in Result: a locker's share list, the
 * link terms agreement flag, an item's key type and a locker's link data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts.Share
{
    public interface IShareStatusTrayGrpcService
    {
        Task<Result<SharableItemData[]>> GetShareList(Guid lockerId);
        Task<Result<bool>> GetShareViaLinkTermsAgreementStatus();
        Task<Result> SetShareViaLinkTermsAgreementStatus();
        Task<ShareType> GetActiveItemKeyType(Guid itemId);
        Task<ShareLockerViaLinkData> GetShareLockerViaLinkData(Guid lockerId);
        /// <summary>
        /// The Result holds a dictionary from string keys to lists of ShareValidation entries for
        /// the given email array.
        /// </summary>
        Task<Result<Dictionary<string, List<ShareValidation>>>> GetEmailsValidation(string[] emails);
    }
}
