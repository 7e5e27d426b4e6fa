/*
 * Declares twelve parameterless operations for file link sharing, each returning a Task with no
 * result value, so callers can only await completion.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.LockerShare
{
    public interface IShareFileViaLinkEventsService
    {
        Task SendManageShareCopyContextMenu();
        Task SendGenerateLinkButton();
        Task SendGenerateLinkSuccess();
        Task SendGenerateLinkFail();
        Task SendManageShareCopyScreen();
        Task SendManageShareCopyScreenClose();
        Task SendManageShareCopyScreenDone();
        Task SendCopyLink();
        Task SendCopySecurityCode();
        /// <summary>
        /// The delete members have the same parameterless Task shape as the Send members.
        /// </summary>
        Task DeleteLinkButton();
        Task DeleteLinkSuccess();
        Task DeleteLinkFail();
    }
}
