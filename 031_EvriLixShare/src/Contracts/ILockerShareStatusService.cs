/*
 * Declares sharing queries: an item's share list, invitations, the key type of an item and
 * per-email validation results.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface ILockerShareStatusService
{
    Task<Result<SharableItemData[]>> GetSharesList(Guid itemId, string lockerName);

    /// <summary>
    /// These invitation queries return arrays directly, not a Result, so failures can only arrive
    /// as exceptions.
    /// </summary>
    Task<ShareNotificationData[]> GetShareInvitations();

    Task<ShareNotificationData[]> GetNewUserShareInvitations();

    Task<ShareType> GetActiveItemKeyType(Guid itemId);

    Task<Result<Dictionary<string, List<ShareValidation>>>> GetEmailsValidation(string[] emails);
}
