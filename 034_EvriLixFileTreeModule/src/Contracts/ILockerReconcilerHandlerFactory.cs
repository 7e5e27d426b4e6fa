/*
 * Picks the ILockerReconcilerHandler to use for a given path string.
 */
namespace EvriLix.FileTreeModule.Contracts;

internal interface ILockerReconcilerHandlerFactory
{
    ILockerReconcilerHandler GetFor(string path);
}
