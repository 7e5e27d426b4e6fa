/*
 * Tracks opened sessions in an observable dictionary keyed by a file id paired with a uint.
 */
using EvriLix.Shared.Data;
using ObservableCollections;

namespace EvriLix.Shared.Contracts;

public interface IOpenedFiles
{
    ObservableDictionary<(FileId, uint), LockedFileByProcessInfo> OpenedSessions { get; }
}
