/*
 * Contract that chooses a locker reconciler handler for a given path string.
 */
namespace EvriLix.FileTreeModule;

internal interface ILockerReconcilerHandlerFactory
{
    ILockerReconcilerHandler GetFor(String path);
}
