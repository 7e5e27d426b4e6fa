using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Contracts.CloudFilter;

namespace EvriLix.FileTreeModule.Services;

/// <summary>
/// Likely caused by the following actions:
/// * Caused by an action that should not be replicated:
///   * For example, evrilix:/// copied into evrilix:///evrilix/
///   * For example, a shortcut created and copied inside evrilix:///
///   * We might not support yet a use case or file type
/// </summary>
internal class IgnoreHandler : BaseReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;

    public IgnoreHandler(
        ReconciledFileInfo info,
        ICloudFilterApi cloudFilterApi) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
    }

    public override ReconcilerAction Action => ReconcilerAction.Ignore;

    /// <summary>
    /// No operations are requested and the item stays in the tree; only its pin state changes
    /// locally.
    /// </summary>
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Unpins only this item: ModeSingle leaves any children as they are, so nothing about the
        // item is replicated.
        _cloudFilterApi.SetPinState(path, FilePinState.Unpinned, FilePinFlags.ModeSingle);

        var result = new ReconcilerHandlerResult()
        {
            OperationRequests = []
        };

        return Task.FromResult(result);
    }
}
