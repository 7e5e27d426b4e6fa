using FeatureConfig.Abstractions;

namespace FeatureConfig.Core.Interfaces
{
    public interface IFeatureConfigFactory
    {
        IFeatureConfig Create(string configName);
    }
}
