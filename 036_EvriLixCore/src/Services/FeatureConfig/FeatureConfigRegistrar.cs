using FeatureConfig;
using FeatureConfig.Abstractions;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.Core.Services.FeatureConfig;

internal class FeatureConfigRegistrar
{
    private const string FILE_NAME = "EvriLix_PROD";

    private readonly ILoggerFactory _loggerFactory;
    private readonly DefaultHttpClient _httpClient;

    public FeatureConfigRegistrar(ILoggerFactory loggerFactory, DefaultHttpClient httpClient)
    {
        _loggerFactory = loggerFactory;
        _httpClient = httpClient;
    }

    /// <summary>
    /// Each call builds a new config for the EvriLix_PROD file, using the HTTP provider, a
    /// file-backed cache under the app data path and REFRESH_TIME refreshes.
    /// </summary>
    public IFeatureConfig CreateFeatureConfig()
    {
        return new FeatureConfigFactoryBuilder()
            .WithFileProvider(new FeatureConfigFileProvider(_httpClient))
            .WithLogger(_loggerFactory)
            .WithFileBackedCache(AppConstants.APP_DATA_PATH)
            .WithConfigSettings(new global::FeatureConfig.Core.Model.ConfigSettings() { RefreshTimeSpan = FeatureConfigConstants.REFRESH_TIME })
            .WithMelranexVpnAppEnvironment(new FeatureConfigMetadata("default", EvriLix.Shared.Core.ApplicationSettings.CoreSettings.Version))
            .Build()
            .Create(FILE_NAME);
    }
}
