/*
 * Declares nine parameterless Task operations for locker link sharing. Eight names match
 * IShareFileViaLinkEventsService, but neither interface inherits the other.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.LockerShare
{
    public interface IShareLockerViaLinkEventsService
    {
        Task ManageShareLockerViaLinkTabOpened();
        Task SendGenerateLinkButton();
        Task SendGenerateLinkSuccess();
        Task SendGenerateLinkFail();
        Task SendCopyLink();
        Task SendCopySecurityCode();
        Task DeleteLinkButton();
        Task DeleteLinkSuccess();
        Task DeleteLinkFail();
    }
}
