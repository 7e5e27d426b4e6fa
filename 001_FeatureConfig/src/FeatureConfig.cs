/*
 * Resolves typed feature values from a cached config document. The constructor builds a
 * FeatureConfigCacheProvider for one jsonId. Synchronize asks that provider to refresh its cache.
 * GetValue reads the current config, finds the entry whose Feature matches, and among its
 * settings, taken from highest weight down, returns the first whose OS, architecture, channel, app
 * version and additional parameters all fit the app environment. Both public calls log and swallow
 * any exception, and GetValue then returns the caller's default.
 */
using NLog;
using FeatureConfig.Abstractions;
using FeatureConfig.Core.Helpers;
using FeatureConfig.Core.Interfaces;
using FeatureConfig.Core.Interfaces.Internal;
using FeatureConfig.Core.Model;
using FeatureConfig.Providers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig
{
    public class FeatureConfig : IFeatureConfig
    {
        private readonly IFeatureConfigCacheProvider _featureConfigCacheProvider;
        private readonly ICustomValidator _customValidator;
        private readonly AppEnvironment _appEnvironment;
        private readonly ILogger _logger;

        public FeatureConfig(
            IJsonProvider jsonProvider,
            IJsonRepository repo,
            ILogger logger,
            ICustomValidator customValidator,
            AppEnvironment appEnv,
            ConfigSettings settings,
            string jsonId)
        {
            _appEnvironment = appEnv;
            _logger = logger;
            _customValidator = customValidator;
            // The cache provider is created here rather than injected, so every FeatureConfig
            // instance has its own provider for its jsonId.
            _featureConfigCacheProvider = new FeatureConfigCacheProvider(jsonProvider, repo, _logger, settings, jsonId);
        }

        public async Task Synchronize(CancellationToken ct)
        {
            try
            {
                _logger?.Info("Synchronizing config with cache");
                // A failed refresh never reaches the caller; it is visible only in the log, and
                // later reads use whatever the cache still holds.
                await _featureConfigCacheProvider.Synchronize(ct);
            }
            catch (Exception e)
            {
                _logger?.Error(e, "Failed to synchronize with cache");
            }
        }

        public async Task<T> GetValue<T>(string feature, CancellationToken ct, T defaultValue)
        {
            try
            {
                _logger?.Debug($"Getting [{feature}] value...");
                // A null config is accepted by GetSetting and ends in the default value.
                var config = await _featureConfigCacheProvider.GetConfig(ct);
                var setting = GetSetting(feature, config);

                if (setting != null)
                {
                    _logger?.Debug($"Returning value from config [{ setting.Value }]...");
                    // This is an unboxing cast, so the stored runtime type must match T exactly; a
                    // mismatch throws InvalidCastException, which the catch below turns into
                    // defaultValue.
                    return (T)setting.Value;
                }

                _logger?.Info($"Returning default value [{ defaultValue }]");
                return defaultValue;
            }
            catch (Exception e)
            {
                _logger?.Error(e, $"Failed to get [{feature}] value. Returning default value: [{defaultValue}]");
                return defaultValue;
            }
        }

        internal Setting? GetSetting(string feature, FeatureConfigs? featureConfig)
        {
            // Feature names are compared with ==, which is case-sensitive; if two entries share a
            // name, the first one wins.
            var config = featureConfig?.Configs?.Where(x => x.Feature == feature).FirstOrDefault();

            // A feature with no settings behaves like a missing feature, and the caller gets the
            // default.
            if (config == null || config.Settings.Length == 0)
            {
                return null;
            }

            return GetValidSetting(config.Settings);
        }

        internal Setting? GetValidSetting(Setting[] settings)
        {
            // Highest weight is tried first, e.g. weights 1, 5, 3 are checked as 5, 3, 1. The sort
            // is stable, so equal weights keep their document order.
            foreach (var setting in settings.OrderByDescending(x => x.Weight))
            {
                // An empty list means this setting places no restriction on that dimension.
                var os = setting.Os.Length == 0 || setting.Os.Contains(_appEnvironment.PlatformVersion);
                var architecture = setting.Architecture.Length == 0 || setting.Architecture.Contains(_appEnvironment.Architecture);
                var channel = setting.Channel.Length == 0 || setting.Channel.Contains(_appEnvironment.Channel);
                var appVersion = IsAppVersionValid(setting.AppVersion);
                // With DefaultCustomValidator, any setting that carries an Additional object fails
                // here.
                var additionalParameters = _customValidator.Validate(setting.Additional);

                // All five checks must hold. If no setting qualifies, null is returned and
                // GetValue falls back to the default.
                if (os && architecture && channel && appVersion && additionalParameters)
                {
                    return setting;
                }
            }

            return null;
        }

        /// <summary>
        /// The app's version is on the left, so GreaterThan 2.0 passes for an app at 2.1.
        /// NotComparable always passes, and any other operator value fails.
        /// </summary>
        internal bool IsAppVersionValid(VersionComparator appVersion)
        {
            switch (appVersion.ComparisonOperator)
            {
                case Core.Enums.Comparator.Equal:
                    return _appEnvironment.AppVersion == appVersion.AppVersion;
                case Core.Enums.Comparator.GreaterThan:
                    return _appEnvironment.AppVersion > appVersion.AppVersion;
                case Core.Enums.Comparator.LessThan:
                    return _appEnvironment.AppVersion < appVersion.AppVersion;
                case Core.Enums.Comparator.GreaterThanOrEqual:
                    return _appEnvironment.AppVersion >= appVersion.AppVersion;
                case Core.Enums.Comparator.LessThanOrEqual:
                    return _appEnvironment.AppVersion <= appVersion.AppVersion;
                case Core.Enums.Comparator.NotComparable:
                    return true;
                default:
                    return false;
            }
        }
    }
}
