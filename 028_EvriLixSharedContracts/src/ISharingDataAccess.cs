/*
 * Manages sharing for an item path: streams its sharing data given a refresh observable, invites
 * users by email with a role, changes a user's role, and creates or revokes share links.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ISharingDataAccess
{
    Observable<ItemSharingData> GetSharingDataObservable(string path, Observable<Unit> refreshObservable);

    Task InviteUsers(string path, ShareAccess role, string[] emails, CancellationToken cancellationToken = default);

    Task UpdateRole(string path, ShareUser user, ShareAccess newAccess, CancellationToken cancellationToken = default);

    /// <summary>
    /// The expiration is an absolute point in time, not a duration.
    /// </summary>
    Task<ShareLinkData> CreateShareLink(string path, DateTimeOffset expiration, CancellationToken ct);

    /// <summary>
    /// The revoked link can no longer be opened.
    /// </summary>
    Task RevokeShareLink(Guid shareLinkId, CancellationToken ct);
}
