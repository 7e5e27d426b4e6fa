/*
 * Reads and changes sharing for a path. Sharing data arrives as an observable that the caller
 * drives with its own refresh signal, while inviting users, changing a role, and creating or
 * revoking a link share are one-off async calls. Only InviteUsers and UpdateRole default their
 * cancellation token.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using R3;

namespace EvriLix.Shared.Contracts.Sharing;

public interface ISharingDataAccess
{
    Observable<ItemSharingData> GetSharingDataObservable(string path, Observable<Unit> refreshObservable);

    Task InviteUsers(string path, ShareAccess role, string[] emails, CancellationToken cancellationToken = default);

    Task UpdateRole(string path, ShareUser user, ShareAccess newAccess, CancellationToken cancellationToken = default);

    Task<LinkshareData> CreateLinkshare(string path, DateTimeOffset expiration, CancellationToken ct);

    /// <summary>
    /// The revoked link share can no longer be opened.
    /// </summary>
    Task RevokeLinkshare(Guid linkshareId, CancellationToken ct);
}
