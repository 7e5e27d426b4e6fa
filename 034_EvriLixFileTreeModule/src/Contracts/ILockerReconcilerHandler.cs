using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data.Contracts.FileSystem;
using EvriLix.Shared.Data.Enums.FileSystem;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule.Contracts;

internal interface ILockerReconcilerHandler
{
    LockerReconcilerAction Action { get; }

    /// <summary>
    /// Returns None when the locker path needs no file operation.
    /// </summary>
    Task<OneOf<FileOperationRequest, None>> Reconcile(string path);
}
