using FeatureConfig.Core.Model;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Core.Interfaces.Internal
{
    /// <summary>
    /// The cache of the last valid JSON of each config id, with its hash. Get returns null when
    /// nothing is cached.
    /// </summary>
    public interface IJsonRepository
    {
        Task<CachedJson?> Get(string jsonId, CancellationToken ct);

        Task Save(string jsonId, CachedJson cachedJson, CancellationToken ct);
    }
}
