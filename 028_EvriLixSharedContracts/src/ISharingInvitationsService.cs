/*
 * Exposes sharing invitations as an observable stream of arrays, a void load request, and an
 * asynchronous, cancellable email check.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ISharingInvitationsService
{
    public Observable<ActionableInvitation[]> InvitationsObservable { get; }
    void LoadInvitations();
    Task<bool> IsEmailValid(string email, CancellationToken ct);
}
