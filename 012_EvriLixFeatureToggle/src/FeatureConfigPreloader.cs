/*
 * Starts the feature config's Synchronize from Start, the IRequireInitAfterCreate entry point. The
 * task is returned unawaited, so waiting and handling errors are left to the caller.
 */
using System.Threading;
using System.Threading.Tasks;
using FeatureConfig.Abstractions;
using FeatureConfig.Core.Interfaces;
using EvriLix.Core.Functional;

namespace EvriLix.FeatureToggle
{
    public class FeatureConfigPreloader : IRequireInitAfterCreate
    {
        private readonly IFeatureConfig _featureConfigProvider;

        public FeatureConfigPreloader(IFeatureConfig featureConfigProvider)
        {
            _featureConfigProvider = featureConfigProvider;
        }

        public Task Start(CancellationToken ct)
        {
            return _featureConfigProvider.Synchronize(ct);
        }
    }
}
