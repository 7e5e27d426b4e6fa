/*
 * Handles a new locker by returning a request for the caller to remove the cloud filter from the
 * folder at the given path.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class NewLockerHandler : BaseLockerReconcilerHandler
{
    public NewLockerHandler(ReconciledLockerInfo info) : base(info)
    {
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.NewLocker;

    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        // The second path in the request is passed as an empty string for this operation.
        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new LockerUtilFileOperationRequest(FileOperation.RemoveCloudFilter, path, string.Empty));
    }
}
