/*
 * Declares argument-free async events for quitting and for the start, updating, failed and restart
 * screens.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.ForceUpdate
{
    public interface IForceUpdateEventsService
    {
        Task QuitApp();
        Task StartScreen();
        Task UpdatingScreen();
        Task FailedScreen();
        Task RestartAppScreen();
        Task RestartAndUpdateScreen();
        Task RestartDeviceScreen();
    }
}
