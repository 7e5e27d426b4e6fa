/*
 * Contract for sharing a whole locker by link, given only the locker id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface INLCoreShareLockerViaLinkService
    {
        Task<RalveRiaShareLockerViaLinkResult> ShareLockerViaLink(Guid lockerId);
    }
}
