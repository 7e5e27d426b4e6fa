/*
 * Contract for sharing one file by link, by locker and file id; it matches
 * INLCoreShareFileViaLinkService.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IShareFileViaLinkHandler
    {
        Task<RalveRiaShareFileViaLinkResult> ShareFileViaLink(Guid lockerId, Guid fileId);
    }
}
