using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Defaults;
using EvriLix.SystemBase.Utils;
using FeatureConfig.Abstractions;
using Newtonsoft.Json;

namespace EvriLix.Core.Settings
{
    /// <summary>
    /// The file categories of the analytics events (016's FileAnalyticsService): the remote config's
    /// EXTENSION_CATEGORIES (a JSON object of category to extensions, read as FirebaseConfigManager reads its
    /// values), or the built-in categories while the config has none.
    /// </summary>
    [AppScope(Scope.Singleton)]
    public class ExtensionsCategoriesService : IExtensionsCategoriesService
    {
        private readonly IFeatureConfig _featureConfig;

        public ExtensionsCategoriesService(IFeatureConfig featureConfig)
        {
            _featureConfig = featureConfig;
        }

        public async Task<IDictionary<string, string[]>> GetExtensionCategories()
        {
            var json = await _featureConfig.GetValue<string>(Constants.EXTENSION_CATEGORIES, CancellationToken.None, null);

            return string.IsNullOrEmpty(json)
                ? Constants.EXTENSION_CATEGORIES_DEFAULT.ToDictionary(category => category.Key, category => category.Value.ToArray())
                : JsonConvert.DeserializeObject<Dictionary<string, string[]>>(json);
        }
    }
}
