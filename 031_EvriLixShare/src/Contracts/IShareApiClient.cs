/*
 * Declares the backend sharing calls that ShareApiClient implements; every one except
 * DeleteTemporaryUser returns a Result.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Share.Models;
using EvriLix.Share.Models.ShareLockerViaLink;
using System.Threading.Tasks;

namespace EvriLix.Share.Contracts;

public interface IShareApiClient
{
    Task<Result<GetLockerLinkResponse[]>> GetLockerLink(GetLockerLinkRequest request);
    /// <summary>
    /// Returns a bare Task, so callers must handle a failed delete as an exception.
    /// </summary>
    Task DeleteTemporaryUser(DeleteTemporaryUserRequest request);
    Task<Result<VaultItemShareResponse>> ShareItem(VaultItemShareRequest[] request);
    Task<Result<ShareLockerViaLinkResponse>> ShareLockerViaLink(ShareLockerViaLinkRequest request);
    /// <summary>
    /// On this call and the next three, the timestamp parameter is sent as the
    /// X-Authorization-Timestamp header.
    /// </summary>
    Task<Result> AcceptShare(string timestamp, VaultItemAcceptShare request);
    Task<Result> RejectShare(string timestamp, VaultItemRejectShare request);
    Task<Result> RemoveItem(string timestamp, VaultItemRemoveShare[] request);
    Task<Result> RemoveAllItemShares(string timestamp, VaultItemRemoveAllShares[] request);
    Task<Result<VaultItemPendingWithKeys[]>> GetPendingShares(VaultPendingSharesWithKeys data);
    Task<Result<EmailsValidationResponse>> GetEmailsValidation(EmailsValidationRequest urlParams);
    Task<Result<PublicKeysWithTrust[]>> GetKeysByUserEmail(UserKeysByEmailsRequest urlParams);
}
