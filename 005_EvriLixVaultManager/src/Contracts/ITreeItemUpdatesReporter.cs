/*
 * Callback contract that reports a sent update as an id and a size.
 */
namespace EvriLix.VaultManager.Contracts;

public interface ITreeItemUpdatesReporter
{
    public void UpdateSent(Guid id, long size);
}
