/*
 * Defines a watcher that StartupChain starts after authentication completes.
 */
namespace EvriLix.App.Contracts;

internal interface ILaunchArgsWatcher
{
    void StartWatching();
}
