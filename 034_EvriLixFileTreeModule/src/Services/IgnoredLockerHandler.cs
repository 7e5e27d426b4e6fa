/*
 * Reconciliation handler for lockers classed as ignored: Reconcile does no work and returns None,
 * so the caller gets no file operation request for the folder.
 */
using System;
using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Contracts;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class IgnoredLockerHandler : BaseLockerReconcilerHandler
{
    public IgnoredLockerHandler(ReconciledLockerInfo info) : base(info)
    {
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerIgnored;

    /// <summary>
    /// The path argument is unused, and the task completes synchronously.
    /// </summary>
    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new None());
    }
}
