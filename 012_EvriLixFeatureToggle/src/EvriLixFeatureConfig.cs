/*
 * Adapts IFeatureConfig to boolean feature checks by turning a feature into its lookup key and
 * passing along a fallback and the cancellation token. A FeatureEnum is keyed by its description
 * text, with the fallback supplied by the caller. An IFeature carries its own key string and
 * default.
 */
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig.Abstractions;
using FeatureConfig.Core.Interfaces;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Features;
using EvriLix.FeatureToggle.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Extensions;

namespace EvriLix.FeatureToggle
{
    [AppScope(Scope.Logon)]
    public class EvriLixFeatureConfig : IEvriLixFeatureConfig
    {
        private readonly IFeatureConfig _featureConfig;

        public EvriLixFeatureConfig(IFeatureConfig featureConfig)
        {
            _featureConfig = featureConfig;
        }

        public async Task<bool> IsFeatureEnabled(FeatureEnum feature, bool defaultValue, CancellationToken ct = default)
        {
            // Changing an enum's description changes the key that is looked up.
            return await _featureConfig.GetValue<bool>(feature.ToDescription(), ct, defaultValue);
        }

        public async Task<bool> IsFeatureEnabled(IFeature feature, CancellationToken ct = default)
        {
            return await _featureConfig.GetValue<bool>(feature.FeatureString, ct, feature.DefaultValue);
        }
    }
}
