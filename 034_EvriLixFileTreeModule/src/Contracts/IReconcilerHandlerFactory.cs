/*
 * Selects an IReconcilerHandler for a FileSystemItem, with or without an explicit
 * ReconcilerAction.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Contracts;

internal interface IReconcilerHandlerFactory
{
    IReconcilerHandler GetFor(FileSystemItem path);

    IReconcilerHandler GetFor(FileSystemItem path, ReconcilerAction action);
}
