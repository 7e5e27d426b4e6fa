/*
 * Declares link sharing for a file in a locker: fetching a generated link, creating one, and
 * invalidating a link by its temporary user id.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareFileViaLinkService
{
    Task<Result<ShareFileViaLinkData>> TryFetchGeneratedLink(Guid lockerId, Guid fileId);

    Task<Result<ShareFileViaLinkData>> ShareFileViaLink(Guid lockerId, Guid fileId);

    Task<Result> InvalidateFileShareUrl(Guid temporaryUserId);
}
