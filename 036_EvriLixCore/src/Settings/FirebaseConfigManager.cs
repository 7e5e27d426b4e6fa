using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Defaults;
using EvriLix.Data.Models;
using EvriLix.SystemBase.Utils;
using FeatureConfig.Abstractions;
using Newtonsoft.Json;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// Reads the remote config through the feature configuration: each value is a JSON string
    /// under its config name.
    /// </summary>
    [AppScope(Scope.Singleton, true)]
    public class FirebaseConfigManager : IFirebaseConfigManager
    {
        private readonly IFeatureConfig _featureConfig;

        public FirebaseConfigManager(IFeatureConfig featureConfig)
        {
            _featureConfig = featureConfig;
            OnboardingItems = new Lazy<IEnumerable<OnboardingItem>>(() => Read<List<OnboardingSettingItem>>(Constants.ONBOARDING_ITEMS));
            ExtensionCategories = new Lazy<Dictionary<string, string[]>>(() => Read<Dictionary<string, string[]>>(Constants.EXTENSION_CATEGORIES));
        }

        public Lazy<IEnumerable<OnboardingItem>> OnboardingItems { get; }

        public Lazy<Dictionary<string, string[]>> ExtensionCategories { get; }

        /// <summary>
        /// Runs off the caller's thread, so a UI-thread reader does not deadlock on the config's
        /// own awaits. A missing value gives null; invalid JSON throws to the reader.
        /// </summary>
        private T Read<T>(string configName) where T : class
        {
            var json = Task.Run(() => _featureConfig.GetValue<string>(configName, CancellationToken.None, null)).GetAwaiter().GetResult();
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }
    }
}
