/*
 * Declares async events for showing the recovery key screen and copying the key.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.Common.RecoveryKeyEvents
{
    public interface ICommonRecoveryKeyEvents
    {
        Task RecoveryKeyScreen();
        Task RecoveryKeyCopy();
    }
}
