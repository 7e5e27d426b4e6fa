using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using R3;

namespace EvriLix.Shared.Contracts.Sharing;

public interface IRalveRiaChangesSource
{
    /// <summary>
    /// Signalizes that user invitations might have changed since the last invocation.
    /// </summary>
    Observable<Unit> InvitationsChangedObservable { get; }

    /// <summary>
    /// Signalizes that the list of journals with pending accepted invitations might have changed since the last invocation.
    /// </summary>
    Observable<RalveRiaNotification> PreAccessChangedObservable { get; }

    /// <summary>
    /// Signalizes that the list of journals available to the user might have changed since the last invocation.
    /// </summary>
    Observable<RalveRiaNotification> AccessChangedObservable { get; }

    /// <summary>
    /// Signalizes that nodes for RalveRia journals might have changed since the last invocation.
    /// </summary>
    Observable<RalveRiaNotification> UpdatedItemObservable { get; }

    /// <summary>
    /// Emits cache update events, unlike the other observables which only signal possible changes.
    /// </summary>
    Observable<CacheUpdateEvent> CacheUpdatesObservable { get; }
}
