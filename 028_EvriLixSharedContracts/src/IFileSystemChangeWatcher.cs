/*
 * Declares a paired start and stop for watching the root.
 */
namespace EvriLix.Shared.Contracts;

public interface IFileSystemChangeWatcher
{
    void StartWatchingRoot();

    void StopWatchingRoot();
}
