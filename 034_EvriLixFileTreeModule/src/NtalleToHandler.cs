/*
 * Handles lockers whose action is None by marking the path as in sync through the cloud filter
 * API, and produces no file operation request.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;

namespace EvriLix.FileTreeModule;

internal class NtalleToHandler : BaseLockerReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly ICorruptedLockersManager _corruptedLockersManager;

    public NtalleToHandler(
      ReconciledLockerInfo info,
      ICloudFilterApi cloudFilterApi,
      ICorruptedLockersManager corruptedLockersManager) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _corruptedLockersManager = corruptedLockersManager;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.None;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        // Runs on every call, so a locker that needs no action is always marked in sync.
        _cloudFilterApi.SetInSyncState(path, true);

        return Task.FromResult<OneOf<FileOperationRequest, None>>(new None());
    }
}
