using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;

// ReSharper disable once CheckNamespace
namespace EvriLix.Sharing.Services;

/// <summary>
/// A No-Op implementation of ISharingInvitationsService that never emits invitations and treats every email as valid.
/// </summary>
internal class NoOpSharingInvitationsService : ISharingInvitationsService, EvriLix.Shared.Contracts.ISharingInvitationsService {
	/// <summary>
	/// Never emits and never completes, so subscribers stay subscribed and see no invitations.
	/// </summary>
	public R3.Observable<ActionableInvitation[]> InvitationsObservable => R3.Observable.Never<ActionableInvitation[]>();

	public void LoadInvitations() { }

	/// <summary>
	/// Both overloads accept every email, including empty ones, without a request.
	/// </summary>
	public Task<bool> IsEmailValid(string email, CancellationToken ct) => Task.FromResult(true);

	public bool IsEmailValid(string email) => true;
}
