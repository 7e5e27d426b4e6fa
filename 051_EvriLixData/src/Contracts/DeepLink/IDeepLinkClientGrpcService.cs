/*
 * Contract for reporting a deep-link failure message, or an authentication request that arrived by
 * deep link.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.DeepLink
{
    public interface IDeepLinkClientGrpcService
    {
        Task NotifyDeepLinkFailure(string errorMessage);
        Task AuthenticationRequestReceivedWithDeepLink();
    }
}
