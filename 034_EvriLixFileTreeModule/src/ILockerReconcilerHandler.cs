/*
 * Contract for a handler, tagged with an action, that turns a path into a request or None.
 */
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule;

internal interface ILockerReconcilerHandler
{
    LockerReconcilerAction Action { get; }
    Task<OneOf<FileOperationRequest, None>> Reconcile(String path);
}
