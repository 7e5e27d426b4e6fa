/*
 * Exposes named user settings kept in the API key-value store. The next NPS time and the NPS close
 * count are cached with expiry, while the share-a-copy terms agreement is cached without expiry.
 * Each Create call adds a key through AddValue, each Update call goes through UpdateValue, and
 * each read checks the base class cache first.
 */
#nullable enable

using System.Threading.Tasks;
using EvriLix.Api.Contracts;
using EvriLix.Core.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Infrastructure.Settings
{
    public class ApiKeyValueStorage : ApiKeyValueStorageBase, IApiKeyValueStorage
    {
        public ApiKeyValueStorage(IApiClient apiClient, IKeyValueCache keyValueCache, IPersistedAuthenticator persistedAuthenticator, IMelranexLogger logger)
            : base(apiClient, keyValueCache, logger)
        {
            // With this subscription every authentication purges the cache, so values cached
            // before it are not served afterwards.
            persistedAuthenticator.Authenticated += OnUserAuthenticated;
        }

        public Task<long?> GetNextNpsTime()
        {
            return GetValue<long?>("next_nps_timestamp", true);
        }

        public Task<Result> CreateNextNpsTime(long nextNpsTime)
        {
            return AddValue("next_nps_timestamp", nextNpsTime.ToString(), true);
        }
        public Task<Result> UpdateNextNpsTime(long nextNpsTime)
        {
            return UpdateValue("next_nps_timestamp", nextNpsTime.ToString(), true);
        }

        public Task<int?> GetNpsCloseCount()
        {
            return GetValue<int?>("closed_nps_count", true);
        }

        public Task<Result> CreateNpsCloseCount(int npsCloseCount)
        {
            return AddValue("closed_nps_count", npsCloseCount.ToString(), true);
        }

        public Task<Result> UpdateNpsCloseCount(int npsCloseCount)
        {
            return UpdateValue("closed_nps_count", npsCloseCount.ToString(), true);
        }

        public Task<bool?> HasAgreedToShareACopyTermsAndConditions()
        {
            return GetValue<bool?>("agree_share_copy_terms_of_service_b2c", false);
        }

        public Task<Result> SetShareACopyTermsAndConditionsAgreed()
        {
            // The value is stored as bool.TrueString, which GetValue converts back to true through
            // Convert.ChangeType.
            return AddValue("agree_share_copy_terms_of_service_b2c", bool.TrueString, false);
        }

        private void OnUserAuthenticated(object? sender, UserEventArgs e)
        {
            ClearKeyValueCache();
            // This call is not awaited: after the purge it fetches the agreement flag again in the
            // background and caches it without expiry.
            HasAgreedToShareACopyTermsAndConditions();
        }
    }
}
