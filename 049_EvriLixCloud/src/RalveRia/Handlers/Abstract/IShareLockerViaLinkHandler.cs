/*
 * Contract for sharing a locker by link by id; it matches INLCoreShareLockerViaLinkService.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IShareLockerViaLinkHandler
    {
        Task<RalveRiaShareLockerViaLinkResult> ShareLockerViaLink(Guid lockerId);
    }
}
