/*
 * Watches a file journal between Start and Stop and publishes batches of JournalChange and an idle
 * flag as R3 observables.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.FileSystem;

public interface IFileJournalWatcher
{
    void Start();

    void Stop();

    Observable<JournalChange[]> Changes { get; }

    Observable<bool> IsIdle { get; }

    bool IsRunning { get; }
}
