/*
 * Handles a locker folder classed as abandoned by turning the local folder straight into a
 * placeholder, marked in sync, that carries the matching tree node's identity. The caller gets no
 * file operation request back.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using LockerUtilFileOperationRequest = EvriLix.Shared.Data.FileOperationRequest;

namespace EvriLix.FileTreeModule.Services;

internal class AbandonedLockerHandler : BaseLockerReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    public AbandonedLockerHandler(ReconciledLockerInfo info, ICloudFilterApi cloudFilterApi) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerAbandoned;

    public override Task<OneOf<LockerUtilFileOperationRequest, None>> Reconcile(string path)
    {
        // The placeholder takes its id, locker id and modification time from PathMatchingNode.
        var fileIdentity = new FileIdentity
        {
            Id = PathMatchingNode.Id,
            LockerId = PathMatchingNode.LockerId,
            ModTime = PathMatchingNode.ModTime,
        };

        _cloudFilterApi.ConvertToPlaceholder(path, fileIdentity, markAsInSync: true);
        return Task.FromResult<OneOf<LockerUtilFileOperationRequest, None>>(new None());
    }
}
