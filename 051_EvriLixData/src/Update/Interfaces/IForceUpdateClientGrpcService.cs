/*
 * Declares two asynchronous calls, one that activates the force-update screen and one that
 * navigates it with ForceUpdateInformation.
 */
using System.Threading.Tasks;
using EvriLix.Data.Update.Models;

namespace EvriLix.Data.Update.Interfaces
{
    public interface IForceUpdateClientGrpcService
    {
        Task ActivateForceUpdateScreen();
        Task NavigateForceUpdateScreen(ForceUpdateInformation updateInformation);
    }
}
