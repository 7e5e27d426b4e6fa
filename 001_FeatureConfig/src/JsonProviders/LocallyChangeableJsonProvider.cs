using FeatureConfig.Core.Interfaces.Internal;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.JsonProviders
{
    /// <summary>
    /// Once a config is cached, the cached copy is served instead of the store's, so it can be
    /// changed locally. Its hash is computed from the cached text, so a local change is taken up
    /// at the next synchronization. Until then the inner provider serves the store's copy.
    /// </summary>
    public class LocallyChangeableJsonProvider : IJsonProvider
    {
        private readonly IJsonProvider _jsonProvider;
        private readonly IJsonRepository _repository;

        public LocallyChangeableJsonProvider(IJsonProvider jsonProvider, IJsonRepository repository)
        {
            _jsonProvider = jsonProvider;
            _repository = repository;
        }

        public async Task<string> GetHash(string jsonId, CancellationToken ct)
        {
            var cached = await _repository.Get(jsonId, ct);
            if (cached == null)
            {
                return await _jsonProvider.GetHash(jsonId, ct);
            }

            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(cached.Json))).ToLowerInvariant();
        }

        public async Task<string> GetJson(string jsonId, CancellationToken ct)
        {
            var cached = await _repository.Get(jsonId, ct);
            return cached?.Json ?? await _jsonProvider.GetJson(jsonId, ct);
        }
    }
}
