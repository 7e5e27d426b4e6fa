/*
 * Exposes a stream of file watcher events, one event per emission.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IFileWatcherEventsSource
{
    Observable<FileWatcherEvent> ChangesObservable { get; }
}
