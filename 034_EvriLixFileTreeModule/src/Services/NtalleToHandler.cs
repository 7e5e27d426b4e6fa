/*
 * Handler for the None action: Reconcile marks the folder at the given path as in sync through the
 * cloud filter API and returns None, so no file operation request reaches the caller.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class NtalleToHandler : BaseLockerReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICorruptedLockersManager _corruptedLockersManager;

    public NtalleToHandler(ReconciledLockerInfo info, ICloudFilterApi cloudFilterApi, ICorruptedLockersManager corruptedLockersManager)
        : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _corruptedLockersManager = corruptedLockersManager;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.None;

    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        // Runs synchronously before the completed task is returned; the folder is neither moved
        // nor converted.
        _cloudFilterApi.SetInSyncState(path, true);
        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new None());
    }
}
