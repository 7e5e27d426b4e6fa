/*
 * Handles a locker folder that has no cloud tag but whose path matches a tree node
 * (ReconciledLockerInfo returns LockerAbandoned for this case). It converts the folder back into a
 * placeholder that carries that node's identity, and returns None, so no file operation follows.
 */
using OneOf;
using OneOf.Types;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

namespace EvriLix.FileTreeModule;

internal class AbandonedLockerHandler : BaseLockerReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;

    public AbandonedLockerHandler(ReconciledLockerInfo info, ICloudFilterApi cloudFilterApi) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
    }

    public override LockerReconcilerAction Action => LockerReconcilerAction.LockerAbandoned;

    public override Task<OneOf<FileOperationRequest, None>> Reconcile(string path)
    {
        // The identity comes from PathMatchingNode, because an untagged folder has no placeholder
        // id from which Node could be resolved.
        FileIdentity id = new FileIdentity
        {
            Id = PathMatchingNode.Id, 
            LockerId = PathMatchingNode.LockerId,
            ModTime = PathMatchingNode.ModTime
        };

        _cloudFilterApi.ConvertToPlaceholder(path, id, true);

        return Task.FromResult<OneOf<FileOperationRequest, None>>(new None());
    }
}
