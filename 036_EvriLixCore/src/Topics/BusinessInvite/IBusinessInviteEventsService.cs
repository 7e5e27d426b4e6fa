/*
 * Declares async events for invitation screens and their accept or decline outcomes; only showing
 * the invite screen carries a value, the invitation count.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.BusinessInvite
{
    public interface IBusinessInviteEventsService
    {
        Task InvitationAcceptanceFailed();
        Task InvitationAcceptanceSuccess();
        Task InvitationScreenAccepted();
        Task InvitationScreenDeclined();
        Task InvitationDeclineFailed();
        Task InvitationDeclineScreenAccept();
        Task InvitationDeclineScreenCanceled();
        Task ShowInviteScreen(int invitationCount);
    }
}
