/*
 * Contract for one async step with no result, run by the key chain created and unlocked handlers.
 */
using System.Threading.Tasks;

namespace EvriLix.Organization.Contracts
{
    public interface IOrganizationInviteProcessor
    {
        Task ProcessPendingInvites();
    }
}
