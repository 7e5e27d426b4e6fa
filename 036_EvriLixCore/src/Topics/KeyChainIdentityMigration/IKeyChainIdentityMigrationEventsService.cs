/*
 * Declares async events for the set-up screen and for contacting support.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.KeyChainIdentityMigration
{
    public interface IKeyChainIdentityMigrationEventsService
    {
        Task SetUpScreen();
        Task ContactSupport();
    }
}
