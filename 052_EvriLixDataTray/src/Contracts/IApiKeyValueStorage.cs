using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Data.Tray.Contracts
{
    /// <summary>
    /// The user's values kept in the API's key-value storage that the tray reads and writes: the NPS
    /// survey's schedule and close count, and the share-a-copy terms agreement (Infrastructure's ApiKeyValueStorage).
    /// </summary>
    public interface IApiKeyValueStorage
    {
        Task<long?> GetNextNpsTime();

        Task<Result> CreateNextNpsTime(long nextNpsTime);

        Task<Result> UpdateNextNpsTime(long nextNpsTime);

        Task<int?> GetNpsCloseCount();

        Task<Result> CreateNpsCloseCount(int npsCloseCount);

        Task<Result> UpdateNpsCloseCount(int npsCloseCount);

        Task<bool?> HasAgreedToShareACopyTermsAndConditions();

        Task<Result> SetShareACopyTermsAndConditionsAgreed();
    }
}
