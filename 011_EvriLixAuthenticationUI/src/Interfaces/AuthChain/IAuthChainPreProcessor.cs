/*
 * Declares one asynchronous step that sets the current user when one can be obtained.
 */
using System.Threading.Tasks;

namespace EvriLix.AuthenticationUI.Interfaces.AuthChain
{
    public interface IAuthChainPreProcessor
    {
        Task SetUserIfExists();
    }
}
