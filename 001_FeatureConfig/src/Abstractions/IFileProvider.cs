using System.Threading;
using System.Threading.Tasks;

namespace FeatureConfig.Abstractions
{
    /// <summary>
    /// Fetches one file of the config store by its name (the config id and its extension).
    /// </summary>
    public interface IFileProvider
    {
        Task<byte[]> GetAsync(string fileName, CancellationToken ct);
    }
}
