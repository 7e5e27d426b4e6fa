/*
 * Creates a share link for one file by forwarding the locker id and file id unchanged to the
 * injected share-file handler and returning its task as is; it adds no checks or error handling.
 */
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Data.Models.Cloud;
using System;
using System.Threading.Tasks;

namespace EvriLix.Cloud.Service
{
    public class RalveRiaShareFileViaLinkService : INLCoreShareFileViaLinkService
    {
        private readonly IShareFileViaLinkHandler _shareFileViaLinkHandler;

        public RalveRiaShareFileViaLinkService(IShareFileViaLinkHandler shareFileViaLinkHandler)
        {
            _shareFileViaLinkHandler = shareFileViaLinkHandler;
        }

        public Task<RalveRiaShareFileViaLinkResult> ShareFileViaLink(Guid lockerId, Guid fileId)
        {
            return _shareFileViaLinkHandler.ShareFileViaLink(lockerId, fileId);
        }
    }
}
