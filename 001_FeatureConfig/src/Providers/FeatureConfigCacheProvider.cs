using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Providers
{
    /// <summary>
    /// Holds the parsed config of one JSON id. It starts from the repository's copy and is
    /// synchronized from the JSON provider on request, and on a read once RefreshTimeSpan has
    /// passed since the last synchronization. Only a JSON that passes validation is saved.
    /// </summary>
    public class FeatureConfigCacheProvider : IFeatureConfigCacheProvider
    {
        private readonly IJsonProvider _jsonProvider;
        private readonly IJsonRepository _repository;
        private readonly ILogger? _logger;
        private readonly ConfigSettings _settings;
        private readonly string _jsonId;
        private readonly SemaphoreSlim _lock = new(1, 1);

        private FeatureConfigs? _config;
        private DateTime _lastSynchronization = DateTime.MinValue;

        public FeatureConfigCacheProvider(IJsonProvider jsonProvider, IJsonRepository repository, ILogger? logger, ConfigSettings settings, string jsonId)
        {
            _jsonProvider = jsonProvider;
            _repository = repository;
            _logger = logger;
            _settings = settings;
            _jsonId = jsonId;
        }

        public async Task Synchronize(CancellationToken ct)
        {
            await _lock.WaitAsync(ct);
            try
            {
                await SynchronizeLocked(ct);
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// A failed refresh is logged, and the config held before is returned.
        /// </summary>
        public async Task<FeatureConfigs?> GetConfig(CancellationToken ct)
        {
            await _lock.WaitAsync(ct);
            try
            {
                if (DateTime.UtcNow - _lastSynchronization >= _settings.RefreshTimeSpan)
                {
                    try
                    {
                        await SynchronizeLocked(ct);
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                        _logger?.Error(e, $"Failed to refresh [{_jsonId}]");
                    }
                }

                if (_config == null)
                {
                    var cached = await _repository.Get(_jsonId, ct);
                    _config = cached == null ? null : FeatureConfigReader.Read(cached.Json);
                }

                return _config;
            }
            finally
            {
                _lock.Release();
            }
        }

        private async Task SynchronizeLocked(CancellationToken ct)
        {
            _lastSynchronization = DateTime.UtcNow;

            var cached = await _repository.Get(_jsonId, ct);
            var hash = await _jsonProvider.GetHash(_jsonId, ct);
            if (cached != null && cached.Hash == hash)
            {
                _logger?.Debug($"[{_jsonId}] has not changed");
                _config ??= FeatureConfigReader.Read(cached.Json);
                return;
            }

            var json = await _jsonProvider.GetJson(_jsonId, ct);
            var config = FeatureConfigReader.Read(json);
            await _repository.Save(_jsonId, new CachedJson { Json = json, Hash = hash }, ct);
            _config = config;
            _logger?.Info($"[{_jsonId}] synchronized, version [{config?.Version}]");
        }
    }
}
