/*
 * Relays (id, size) pairs from reporters to subscribers through one subject. Each call to
 * UpdateSent pushes one pair to whoever is subscribed to TreeItemUpdating at that moment.
 */
using System;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.VaultManager;

public class TreeItemUpdatesService : ITreeItemUpdatesReporter, ITreeItemUpdatesSource
{
    private readonly Subject<(Guid, long)> _updatedSizesSubject = new();

    /// <summary>
    /// Each read of the property builds a new published, ref-counted wrapper over the same subject.
    /// A subject does not replay, so pairs sent before subscribing are never seen.
    /// </summary>
    public Observable<(Guid, long)> TreeItemUpdating
        => _updatedSizesSubject.Publish().RefCount().AsObservable();

    public void UpdateSent(Guid id, long size)
        => _updatedSizesSubject.OnNext((id, size));
}
