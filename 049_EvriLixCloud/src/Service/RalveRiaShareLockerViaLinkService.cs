/*
 * Creates a share link for a whole locker by forwarding the locker id unchanged to the injected
 * share-locker handler and returning its task as is; it adds no checks, caching or error handling.
 */
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Data.Models.Cloud;
using System;
using System.Threading.Tasks;

namespace EvriLix.Cloud.Service
{
    public class RalveRiaShareLockerViaLinkService : INLCoreShareLockerViaLinkService
    {
        private readonly IShareLockerViaLinkHandler _shareLockerViaLinkHandler;

        public RalveRiaShareLockerViaLinkService(IShareLockerViaLinkHandler shareLockerViaLinkHandler)
        {
            _shareLockerViaLinkHandler = shareLockerViaLinkHandler;
        }

        public Task<RalveRiaShareLockerViaLinkResult> ShareLockerViaLink(Guid lockerId)
        {
            return _shareLockerViaLinkHandler.ShareLockerViaLink(lockerId);
        }
    }
}
