using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Repository
{
    /// <summary>
    /// A cache that lasts as long as the process.
    /// </summary>
    public class InMemoryJsonRepository : IJsonRepository
    {
        private readonly ConcurrentDictionary<string, CachedJson> _jsons = new();

        public Task<CachedJson?> Get(string jsonId, CancellationToken ct)
        {
            return Task.FromResult(_jsons.TryGetValue(jsonId, out var cachedJson) ? cachedJson : null);
        }

        public Task Save(string jsonId, CachedJson cachedJson, CancellationToken ct)
        {
            _jsons[jsonId] = cachedJson;
            return Task.CompletedTask;
        }
    }
}
