/*
 * Declares reading and setting the user's agreement to the share-via-link terms.
 */
using EvriLix.Core.Functional;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts
{
    public interface IShareTermsAndConditionsService
    {
        Task<Result<bool>> GetShareViaLinkTermsAgreementStatus();

        Task<Result> SetShareViaLinkTermsAgreementStatus();
    }
}
