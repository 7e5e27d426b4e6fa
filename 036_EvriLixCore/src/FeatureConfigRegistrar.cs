/*
 * Builds the feature-config instance for one fixed file name. The HTTP file provider, logging, a
 * file-backed cache under the app data path, a refresh interval and the channel and version
 * metadata all go into the library's factory builder. The config is then created from that name.
 */
using FeatureConfig;
using FeatureConfig.Abstractions;
using FeatureConfig.Core.Model;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Core;

internal class FeatureConfigRegistrar
{
    private const string FILE_NAME = "EvriLix_PROD";

    private readonly ILoggerFactory _loggerFactory;
    private readonly DefaultHttpClient _httpClient;

    public FeatureConfigRegistrar(
        ILoggerFactory loggerFactory,
        DefaultHttpClient httpClient)
    {
        _loggerFactory = loggerFactory;
        _httpClient = httpClient;
    }

    public IFeatureConfig CreateFeatureConfig()
    {
        // Each call builds a new provider and factory, so this registrar keeps no state between
        // calls.
        var fileProvider = new FeatureConfigFileProvider(_httpClient);
        var factory = new FeatureConfigFactoryBuilder()
            .WithFileProvider(fileProvider)
            .WithLogger(_loggerFactory)
            .WithFileBackedCache(AppConstants.APP_DATA_PATH)
            .WithConfigSettings(new ConfigSettings
            {
                RefreshTimeSpan = FeatureConfigConstants.CACHE_REFRESH_TIME
            })
            .WithMelranexVpnAppEnvironment(new FeatureConfigMetadata("default", CoreSettings.Version))
            .Build();
        return factory.Create(FILE_NAME);
    }
}
