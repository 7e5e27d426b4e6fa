using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Abstractions
{
    /// <summary>
    /// One named config set: Synchronize refreshes it, GetValue reads one feature's value for the
    /// running environment.
    /// </summary>
    public interface IFeatureConfig
    {
        Task Synchronize(CancellationToken ct = default);

        Task<T> GetValue<T>(string feature, CancellationToken ct, T defaultValue);
    }
}
