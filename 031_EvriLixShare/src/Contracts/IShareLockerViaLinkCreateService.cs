/*
 * Declares fetching a generated locker link or creating one; both return link data with no Result
 * wrapper.
 */
using EvriLix.Data.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareLockerViaLinkCreateService
{
    Task<ShareLockerViaLinkData> TryFetchLockerGeneratedLInk(Guid lockerId);
    Task<ShareLockerViaLinkData> ShareLockerViaLink(Guid lockerId);
}
