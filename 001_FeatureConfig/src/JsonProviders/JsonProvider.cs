using FeatureConfig.Abstractions;
using FeatureConfig.Core.Interfaces.Internal;
using NLog;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.JsonProviders
{
    /// <summary>
    /// Reads "{jsonId}.json" and its hash "{jsonId}.sha1" through the file provider.
    /// </summary>
    public class JsonProvider : IJsonProvider
    {
        private readonly IFileProvider _fileProvider;
        private readonly ILogger? _logger;

        public JsonProvider(IFileProvider fileProvider, ILogger? logger)
        {
            _fileProvider = fileProvider;
            _logger = logger;
        }

        public async Task<string> GetHash(string jsonId, CancellationToken ct)
        {
            return (await GetText($"{jsonId}.{Consts.HashExtension}", ct)).Trim();
        }

        public Task<string> GetJson(string jsonId, CancellationToken ct)
        {
            return GetText($"{jsonId}.{Consts.JsonExtension}", ct);
        }

        private async Task<string> GetText(string fileName, CancellationToken ct)
        {
            _logger?.Debug($"Getting [{fileName}]");
            var bytes = await _fileProvider.GetAsync(fileName, ct);
            // The reader drops a byte order mark.
            using var reader = new StreamReader(new MemoryStream(bytes));
            return await reader.ReadToEndAsync(ct);
        }
    }
}
