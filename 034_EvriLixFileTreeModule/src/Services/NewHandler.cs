using System.Threading.Tasks;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Services;

/// <summary>
/// Likely caused by any of the following actions:
/// * Created a new folder on the local disk
/// * Copied a file or folder to the local disk
/// * Dropped in from cloud storage
/// * ...
/// </summary>
internal class NewHandler : BaseReconcilerHandler
{
    public NewHandler(ReconciledFileInfo info) : base(info)
    {
    }

    public override ReconcilerAction Action => ReconcilerAction.New;

    /// <summary>
    /// Always requests one upload of the item at its current path and no removal from the tree.
    /// </summary>
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        var result = new ReconcilerHandlerResult()
        {
            OperationRequests =
            [
                new FileOperationRequest(FileOperation.Upload, path)
            ]
        };

        return Task.FromResult(result);
    }

}
