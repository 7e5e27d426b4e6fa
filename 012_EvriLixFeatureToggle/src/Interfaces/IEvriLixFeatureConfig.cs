/*
 * Declares an asynchronous, cancellable query of whether a given FeatureEnum feature is enabled,
 * with a caller-supplied default value.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Enums;

namespace EvriLix.FeatureToggle.Interfaces {
    public interface IEvriLixFeatureConfig {
        Task<bool> IsFeatureEnabled(FeatureEnum feature, bool defaultValue, CancellationToken ct = default);
    }
}
