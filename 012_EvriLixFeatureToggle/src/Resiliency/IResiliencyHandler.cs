/*
 * Fetches a URL's text as a Result, so request failures come back as a failed value.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.FeatureToggle.Resiliency
{
    public interface IResiliencyHandler
    {
        Task<Result<string>> GetAsync(string url, CancellationToken cancellationToken);
    }
}
