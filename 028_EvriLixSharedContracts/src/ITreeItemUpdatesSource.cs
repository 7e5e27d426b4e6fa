/*
 * Publishes a stream of item id and revision pairs as tree items update.
 */
using System;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ITreeItemUpdatesSource
{
    Observable<(Guid id, long revision)> TreeItemUpdating { get; }
}
