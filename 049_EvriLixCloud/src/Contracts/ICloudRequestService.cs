/*
 * Runs a request with untyped, variable arguments and reports success through a Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Cloud.Contracts
{
    public interface ICloudRequestService
    {
        Task<Result> Run(params object[] parameters);
    }
}
