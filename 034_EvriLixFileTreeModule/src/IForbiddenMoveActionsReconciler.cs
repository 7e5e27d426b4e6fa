/*
 * Contract for reconciling a whole array of file system items in a single call.
 */
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal interface IForbiddenMoveActionsReconciler
{
    void Reconcile(FileSystemItem[] filePaths);
}
