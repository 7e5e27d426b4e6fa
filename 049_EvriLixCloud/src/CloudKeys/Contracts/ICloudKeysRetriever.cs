/*
 * Contract for fetching key-generation data asynchronously, wrapped in a Result that can carry
 * either the keys or a failure.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.NLSync.DataContracts;
using EvriLix.Core.Functional;

namespace EvriLix.Cloud.CloudKeys.Contracts
{
    public interface ICloudKeysRetriever
    {
        Task<Result<NLCloudKeyGenerationResult>> GetKeys();
    }
}
