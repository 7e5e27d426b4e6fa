/*
 * Contract for sharing one file by link; the file is addressed by its locker id and its own id.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface INLCoreShareFileViaLinkService
    {
        Task<RalveRiaShareFileViaLinkResult> ShareFileViaLink(Guid lockerId, Guid fileId);
    }

}
