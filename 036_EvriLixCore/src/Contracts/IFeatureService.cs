/*
 * A feature with an IsEnabled flag, set up by Initialize, that turns each ProxyMessage into a
 * JsonResponse.
 */
using EvriLix.Core.Communication;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Core.Communication.Models;

namespace EvriLix.Core.Contracts
{
    public interface IFeatureService
    {
        bool IsEnabled { get; }
        Task Initialize();
        Task<JsonResponse> Process(ProxyMessage message);
    }
}
