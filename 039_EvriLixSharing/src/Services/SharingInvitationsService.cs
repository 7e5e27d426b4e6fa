/*
 * Builds the stream of pending share invitations that a user can act on. A change notification
 * from the changes source, or a call to LoadInvitations, fetches the pending list. The inviter
 * emails are then looked up, and each invitation is wrapped with Accept and Decline delegates.
 * These delegates forward to the share operations and report progress into a subject owned by that
 * invitation. Email checks go through the identities mapping service.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.Sharing;
using EvriLix.Shared.Data.Models.V4;
using R3;
using IIdentitiesMappingService = EvriLix.Shared.Contracts.Sharing.IIdentitiesMappingService;
using IRalveRiaChangesSource = EvriLix.Shared.Contracts.Sharing.IRalveRiaChangesSource;
using IRalveRiaShareOperations = EvriLix.Shared.Contracts.IRalveRiaShareOperations;
using ISharingInvitationsService = EvriLix.Shared.Contracts.Sharing.ISharingInvitationsService;

namespace EvriLix.Sharing.Services;

internal class SharingInvitationsService : ISharingInvitationsService, EvriLix.Shared.Contracts.ISharingInvitationsService
{
    private readonly IRalveRiaChangesSource _ralveRiaChangesSource;
    private readonly IRalveRiaShareOperations _shareOperations;
    private readonly IIdentitiesMappingService _identitiesMappingService;
    private readonly IExceptionHandler<SharingInvitationsService> _exceptionHandler;

    /// <summary>
    /// Manual trigger merged into the invitations pipeline; emitting on it fetches the list again
    /// without waiting for a change notification.
    /// </summary>
    private readonly Subject<Unit> _loadInvitationsSubject = new();

    public SharingInvitationsService(IRalveRiaChangesSource ralveRiaChangesSource,
        IRalveRiaShareOperations shareOperations,
        IIdentitiesMappingService identitiesMappingService,
        IExceptionHandler<SharingInvitationsService> exceptionHandler)
    {
        _ralveRiaChangesSource = ralveRiaChangesSource;
        _shareOperations = shareOperations;
        _identitiesMappingService = identitiesMappingService;
        _exceptionHandler = exceptionHandler;
    }

    /// <summary>
    /// Every access builds a new pipeline because the property is expression-bodied. Triggers that
    /// arrive while a list fetch is running are dropped, not queued. Email mapping for fetched
    /// lists runs sequentially in arrival order.
    /// </summary>
    public Observable<ActionableInvitation[]> InvitationsObservable =>
        _ralveRiaChangesSource.InvitationsChangedObservable.Merge(_loadInvitationsSubject)
            .SelectAwait(async (_, ct) => await _shareOperations.ListPendingInvitations(),
                AwaitOperation.Drop, false, false)
            .SelectAwait(async (invs, ct) =>
            {
                try
                {
                    // Inviter ids are deduplicated before the lookup, so three invitations from
                    // one inviter put that id into the request once.
                    var emailMappings = await _identitiesMappingService.MapUserIdentitiesToEmails(
                        invs.Select(i => i.InviterId).Distinct().ToArray(), ct);

                    return invs.SelectToArray(i => ToActionableInvitation(i, emailMappings));
                }
                catch (Exception e)
                {
                    _exceptionHandler.HandleAsError(e, "Failed to map share users");
                    // A failed lookup empties the whole batch instead of emitting invitations
                    // without emails. The error is reported here and the stream keeps running for
                    // later triggers.
                    return [];
                }
            }, AwaitOperation.Sequential, false, false);

    public void LoadInvitations() => _loadInvitationsSubject.OnNext(Unit.Default);

    /// <summary>
    /// Returns true only when the result holds an entry for this exact email string set to true; a
    /// missing key counts as invalid.
    /// </summary>
    public async Task<bool> IsEmailValid(string email, CancellationToken ct) =>
        (await _identitiesMappingService.ValidateEmails([email], ct)).TryGetValue(email, out var isValid) && isValid;

    private ActionableInvitation ToActionableInvitation(Invitation invitation,
        Dictionary<Guid, string> emailMappings)
    {
        // One progress subject per invitation, starting at 0 and shared by Accept and Decline, so
        // observers see whichever of them runs.
        var progressSubject = new BehaviorSubject<double>(0);

        // An inviter absent from the mapping gets an empty Email instead of causing a failure.
        var invitationEmailFound =
            emailMappings.TryGetValue(invitation.InviterId, out var email);

        return new()
        {
            InvitationId = invitation.InvitationId,
            InviterId = invitation.InviterId,
            Name = invitation.Name,
            Size = invitation.Size,
            HasThumbnail = invitation.HasThumbnail,
            NodeType = invitation.NodeType,
            InvitedAt = invitation.InvitedAt,
            RootToBeMounted = invitation.RootToBeMounted,
            Email = invitationEmailFound ? email! : "",
            Permissions = invitation.Permissions,
            MountsToSupersede = invitation.MountsToSupersede,
            Accept = async () =>
            {
                // Passing CancellationToken.None means this delegate cannot cancel the operation.
                // Progress is subscribed before awaiting, so updates during the run reach the
                // subject.
                var operation = _shareOperations.AcceptInvitation(invitation.InvitationId, CancellationToken.None);
                operation.Progress.Subscribe(progressSubject.AsObserver());
                await operation.Operation();
            },
            Decline = async () =>
            {
                // Mirrors Accept, and decline progress flows into the same subject.
                var operation = _shareOperations.DeclineInvitation(invitation.InvitationId, CancellationToken.None);
                operation.Progress.Subscribe(progressSubject.AsObserver());
                await operation.Operation();
            },
            Progress = progressSubject
        };
    }
}
