using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using NLog;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Repository
{
    /// <summary>
    /// Keeps each config as "{jsonId}.json" with its hash in "{jsonId}.sha1" in the folder, so a
    /// copy outlives the process and can be served when the store cannot be reached.
    /// </summary>
    public class FileSystemJsonRepository : IJsonRepository
    {
        private readonly string _folder;
        private readonly ILogger? _logger;

        public FileSystemJsonRepository(string folder, ILogger? logger)
        {
            _folder = folder;
            _logger = logger;
        }

        public async Task<CachedJson?> Get(string jsonId, CancellationToken ct)
        {
            var jsonPath = GetPath(jsonId, Consts.JsonExtension);
            var hashPath = GetPath(jsonId, Consts.HashExtension);
            if (!File.Exists(jsonPath) || !File.Exists(hashPath))
            {
                return null;
            }

            return new CachedJson
            {
                Json = await File.ReadAllTextAsync(jsonPath, ct),
                Hash = await File.ReadAllTextAsync(hashPath, ct)
            };
        }

        public async Task Save(string jsonId, CachedJson cachedJson, CancellationToken ct)
        {
            Directory.CreateDirectory(_folder);
            await File.WriteAllTextAsync(GetPath(jsonId, Consts.JsonExtension), cachedJson.Json, ct);
            await File.WriteAllTextAsync(GetPath(jsonId, Consts.HashExtension), cachedJson.Hash, ct);
            _logger?.Debug($"Saved [{jsonId}] in [{_folder}]");
        }

        private string GetPath(string jsonId, string extension)
        {
            return Path.Combine(_folder, $"{jsonId}.{extension}");
        }
    }
}
