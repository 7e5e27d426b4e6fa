/*
 * Emits (Id, TreeIndex) tuples pairing an item Guid with a long tree index.
 */
namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface ITreeItemUpdatesSource
{
    R3.Observable<(Guid Id, long TreeIndex)> TreeItemUpdating { get; }
}
