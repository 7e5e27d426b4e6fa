/*
 * Contract for asking asynchronously whether the authentication chain has completed.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Auth
{
    public interface IAuthChainGrpcService
    {
        Task<bool> IsAuthChainCompleted();
    }
}
