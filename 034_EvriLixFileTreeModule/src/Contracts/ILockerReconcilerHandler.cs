/*
 * Handler tagged by LockerReconcilerAction; its async Reconcile turns a path into a
 * FileOperationRequest or None.
 */
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule.Contracts;

internal interface ILockerReconcilerHandler
{
    LockerReconcilerAction Action { get; }

    Task<OneOf<FileOperationRequest, None>> Reconcile(string path);
}
