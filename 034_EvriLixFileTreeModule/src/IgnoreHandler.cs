/*
 * Handles an ignored item by marking its path Excluded in the cloud filter and returning an empty
 * request list.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class IgnoreHandler : BaseReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;

    public IgnoreHandler(
        ReconciledFileInfo info,
        ICloudFilterApi cloudFilterApi)
        : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
    }

    public override ReconcilerAction Action => ReconcilerAction.Ignore;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // The Recursive flag applies the Excluded pin state to the whole subtree when the path is
        // a directory, so nested items are excluded too.
        _cloudFilterApi.SetPinState(path, FilePinState.Excluded, FilePinFlags.Recursive);
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = Array.Empty<FileOperationRequest>(),
        });
    }
}
