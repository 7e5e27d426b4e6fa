/*
 * Declares one call that stores share invitations and processes them.
 */
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts
{
    public interface IShareInvitationsService
    {
        Task StoreAndProcessInvitations();
    }
}
