using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services
{
    /// <summary>
    /// The share-via-link terms agreement, kept in the API's key-value storage; a value that is
    /// missing or could not be read counts as not agreed.
    /// </summary>
    public class ShareTermsAndConditionsService : IShareTermsAndConditionsService
    {
        private readonly IApiKeyValueStorage _apiKeyValueStorage;

        public ShareTermsAndConditionsService(IApiKeyValueStorage apiKeyValueStorage)
        {
            _apiKeyValueStorage = apiKeyValueStorage;
        }

        public async Task<Result<bool>> GetShareViaLinkTermsAgreementStatus()
        {
            return Result.Ok(await _apiKeyValueStorage.HasAgreedToShareACopyTermsAndConditions() ?? false);
        }

        public Task<Result> SetShareViaLinkTermsAgreementStatus()
        {
            return _apiKeyValueStorage.SetShareACopyTermsAndConditionsAgreed();
        }
    }
}
