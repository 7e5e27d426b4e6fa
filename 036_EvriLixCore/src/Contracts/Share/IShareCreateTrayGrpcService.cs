/*
 * Declares async share-creation calls that each return a Result: sharing a locker with recipient
 * strings under an AclEnum permission, and fetching an already generated link or creating a new
 * one, for a single file or a whole locker.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts.Share
{
    public interface IShareCreateTrayGrpcService
    {
        Task<Result<SharableItemData[]>> ShareItem(Guid lockerId, string[] recipients, AclEnum permissions);
        Task<Result<ShareFileViaLinkData>> TryFetchFileGeneratedLink(Guid lockerId, Guid fileId);
        Task<Result<ShareFileViaLinkData>> ShareFileViaLink(Guid lockerId, Guid fileId);
        Task<Result<ShareLockerViaLinkData>> TryFetchLockerGeneratedLink(Guid lockerId);
        Task<Result<ShareLockerViaLinkData>> ShareLockerViaLink(Guid lockerId);
    }
}
