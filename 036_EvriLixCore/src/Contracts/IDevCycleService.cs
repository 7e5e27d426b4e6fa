/*
 * Reads a typed feature flag by key and default value, with no user argument.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IDevCycleService
    {
        Task<T> GetFeatureFlag<T>(string featureKey, T defaultValue);
    }
}
