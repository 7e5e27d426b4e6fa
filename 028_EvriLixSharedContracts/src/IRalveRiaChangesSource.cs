/*
 * Splits changes into separate streams: invitation changes as bare Unit signals, pre-access,
 * access and item updates as notifications, and cache update events.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Exposes changes (updates) received from RalveRia.
/// </summary>
public interface IRalveRiaChangesSource
{
    Observable<Unit> InvitationsChangedObservable { get; }

    Observable<RalveRiaNotification> PreAccessChangedObservable { get; }

    Observable<RalveRiaNotification> AccessChangedObservable { get; }

    Observable<RalveRiaNotification> UpdatedItemObservable { get; }

    Observable<CacheUpdateEvent> CacheUpdatesObservable { get; }
}
