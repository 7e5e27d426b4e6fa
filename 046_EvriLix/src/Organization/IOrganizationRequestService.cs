/*
 * Declares an asynchronous handler that turns a ProxyMessage into a JsonResponse.
 */
using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Models;

namespace EvriLix.Organization
{
    public interface IOrganizationRequestService
    {
        Task<JsonResponse> Process(ProxyMessage message);
    }
}
