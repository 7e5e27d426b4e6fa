/*
 * Publishes FileWatcherEvent values through one R3 observable named ChangesObservable.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using R3;

namespace EvriLix.Shared.Contracts.V4;

public interface IFileWatcherEventsSource
{
    Observable<FileWatcherEvent> ChangesObservable { get; }
}
