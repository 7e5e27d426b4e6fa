/*
 * Keeps an observable dictionary of unsyncable files keyed by FileId, a stream of resolved ids,
 * and a path lookup.
 */
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IUnsyncableFileRegistry
{
    IReadOnlyObservableDictionary<FileId, UnsyncableFile> Files { get; }

    Observable<FileId> Resolved { get; }

    string TryResolvePath(FileId fileId);
}
