/*
 * Contract that chooses a reconciler handler for an item, either inferred or for an explicitly
 * given action.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal interface IReconcilerHandlerFactory
{
    IReconcilerHandler GetFor(FileSystemItem path);
    IReconcilerHandler GetFor(FileSystemItem path, ReconcilerAction action);
}
