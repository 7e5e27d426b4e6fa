using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Core.Interfaces.Internal
{
    /// <summary>
    /// Gives a config's JSON text and the hash that tells whether that text has changed.
    /// </summary>
    public interface IJsonProvider
    {
        Task<string> GetHash(string jsonId, CancellationToken ct);

        Task<string> GetJson(string jsonId, CancellationToken ct);
    }
}
