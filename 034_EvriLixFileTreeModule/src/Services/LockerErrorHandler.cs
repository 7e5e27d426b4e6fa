/*
 * Fallback handler for the Error action, used when no reconciliation action matched a locker
 * folder; it never returns a result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class LockerErrorHandler : BaseLockerReconcilerHandler
{
    public LockerErrorHandler(ReconciledLockerInfo info) : base(info)
    {
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.Error;

    /// <summary>
    /// Throws InvalidOperationException naming the folder path, so callers must be ready to catch
    /// it.
    /// </summary>
    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        throw new InvalidOperationException($"Could not match reconciliation action for locker folder `{path}`");
    }
}
