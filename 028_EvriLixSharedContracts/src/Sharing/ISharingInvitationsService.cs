/*
 * Exposes actionable invitations as an observable of arrays. LoadInvitations returns void, so
 * callers read the invitations from InvitationsObservable.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using R3;

namespace EvriLix.Shared.Contracts.Sharing;

public interface ISharingInvitationsService
{
    Observable<ActionableInvitation[]> InvitationsObservable { get; }

    void LoadInvitations();

    Task<bool> IsEmailValid(string email, CancellationToken ct);
}
