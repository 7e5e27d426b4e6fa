/*
 * Passes the next NPS time and the NPS close count between callers and the injected key-value
 * storage, which does all the reading and writing; no state is kept here.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Feedback;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts;

namespace EvriLix.SysTray.Services.Feedback.Nps
{
    public class NpsManagementGrpcService : INpsManagementGrpcService
    {
        private readonly IApiKeyValueStorage _apiKeyValueStorage;

        public NpsManagementGrpcService(IApiKeyValueStorage apiKeyValueStorage)
        {
            _apiKeyValueStorage = apiKeyValueStorage;
        }
        
        /// <summary>
        /// The nullable result comes straight from storage, so a null reaches the caller unchanged.
        /// </summary>
        public Task<long?> GetNextNpsTime() => _apiKeyValueStorage.GetNextNpsTime();

        /// <summary>
        /// Nothing here checks whether a value already exists, so the caller must choose between
        /// create and update.
        /// </summary>
        public Task<Result> CreateNextNpsTime(long nextNpsTime) => _apiKeyValueStorage.CreateNextNpsTime(nextNpsTime);

        public Task<Result> UpdateNextNpsTime(long nextNpsTime) => _apiKeyValueStorage.UpdateNextNpsTime(nextNpsTime);
      
        public Task<int?> GetNpsCloseCount() => _apiKeyValueStorage.GetNpsCloseCount();

        public Task<Result> CreateNpsCloseCount(int npsCloseCount) => _apiKeyValueStorage.CreateNpsCloseCount(npsCloseCount);

        public Task<Result> UpdateNpsCloseCount(int npsCloseCount) => _apiKeyValueStorage.UpdateNpsCloseCount(npsCloseCount);
        
    }
}
