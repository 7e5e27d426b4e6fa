/*
 * Declares locker link sharing: fetching or creating a link, reading link data synchronously, and
 * invalidating it by temporary user id, where only invalidation returns a Result.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareLockerViaLinkService
{
    Task<ShareLockerViaLinkData> TryFetchGeneratedLink(Guid lockerId);
    Task<ShareLockerViaLinkData> ShareLockerViaLink(Guid lockerId);
    ShareLockerViaLinkData GetShareLockerViaLinkData(Guid lockerId);

    Task<Result> InvalidateLockerShareUrl(Guid temporaryUserId);
}
