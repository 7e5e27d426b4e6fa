/*
 * Declares async get, create and update calls for two stored values, a long next time and an int
 * close count; the getters may return null and the writes return a Result.
 */
using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts.Feedback
{
    public interface INpsManagementGrpcService
    {
        Task<long?> GetNextNpsTime();
        Task<Result> CreateNextNpsTime(long nextNpsTime);
        Task<Result> UpdateNextNpsTime(long nextNpsTime);

        Task<int?> GetNpsCloseCount();
        Task<Result> CreateNpsCloseCount(int npsCloseCount);
        Task<Result> UpdateNpsCloseCount(int npsCloseCount);
    }
}
