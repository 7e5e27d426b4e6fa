using FeatureConfig.Core.Model;
using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Core.Interfaces.Internal
{
    public interface IFeatureConfigCacheProvider
    {
        Task Synchronize(CancellationToken ct);

        Task<FeatureConfigs?> GetConfig(CancellationToken ct);
    }
}
