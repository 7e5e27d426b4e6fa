/*
 * Contract for reporting that an update of a given size was sent for an item id.
 */
using System;

namespace EvriLix.VaultManager;

public interface ITreeItemUpdatesReporter
{
    void UpdateSent(Guid id, long size);
}
