using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Contracts;

/// <summary>
/// Provides common methods to handle reconciliation necessities derived from directories that were moved to EvriLix root folder.
/// </summary>
internal interface IForbiddenMoveActionsReconciler
{
    /// <summary>
    /// Reconciles forbidden move operations on the provided array of file paths.
    /// </summary>
    /// <param name="filePaths">A collection of items to reconcile if a forbidden moved has occurred.</param>
    void Reconcile(FileSystemItem[] filePaths);
}
