/*
 * Declares one asynchronous call that activates force update when it is required.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Update.Interfaces
{
    public interface IForceUpdateTrayGrpcService
    {
        Task ActivateForceUpdateIfRequired();
    }
}
