using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// A component responsible for tracking changes in file system journal.
/// </summary>
public interface IFileJournalWatcher
{
    /// <summary>
    /// Begins watching the journal for changes.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops watching the journal.
    /// </summary>
    void Stop();

    /// <summary>
    /// Gets an observable stream of (batches of) journal entries indicating changes.
    /// </summary>
    Observable<JournalChange[]> Changes { get; }

    /// <summary>
    /// Gets an observable stream of <see langword="true" /> if and only if the journal watcher enters a waiting state.
    /// </summary>
    Observable<bool> IsIdle { get; }

    /// <summary>
    /// Gets a value indicating whether the journal watcher is currently running.
    /// </summary>
    bool IsRunning { get; }
}
