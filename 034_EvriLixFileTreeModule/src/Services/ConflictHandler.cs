using System.Threading.Tasks;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;

namespace EvriLix.FileTreeModule.Services;

/// <summary>
/// Likely caused by the following actions:
/// Local file system standpoint:
/// * Not supported from the local file system
/// File Tree standpoint:
/// * Create a new folder on the cloud storage and upload that one to Evrilix
/// * Renamed the file or the folder on the cloud storage
/// </summary>
internal class ConflictHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IReconcilerHandlerFactory _handlerFactory;

    public ConflictHandler(
        ReconciledFileInfo info,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi,
        IReconcilerHandlerFactory handlerFactory) : base(info)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _handlerFactory = handlerFactory;
    }

    public override ReconcilerAction Action => ReconcilerAction.Conflict;

    /// <summary>
    /// The placeholder must be reverted before the move, otherwise the moved file keeps its
    /// placeholder state.
    /// </summary>
    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // we need to handle the following scenario:
        // Copying evrilix:/// into evrilix:///evrilix/ should create a new file inside evrilix:/// but the
        // operation happens outside evrilix:/// and Node always refers to a
        // evrilix:/// file so we end resolving to the same FileSystemItem.
        // We need to differentiate between a file modification (which we want to
        // bubble up as a changed event) or a file addition which instead should still
        // go out as a conflict event.
        if (IsDirectory || _fileOperationWrapper.GetAttributes(path).HasFlag(FileAttributes.Offline))
        {
            // Despite its variable name, this handler is obtained for ChangedRemotely.
            var changedLocallyHandler = _handlerFactory.GetFor(new FileSystemItem { Path = path, IsDirectory = IsDirectory }, ReconcilerAction.ChangedRemotely);

            return changedLocallyHandler.Reconcile(path, reconciliationState);
        }

        //We 'Revert' the placeholder in order to fire an update event on the Windows side
        //This should force the removal of the 'Pending' status
        //thus bringing the file out of sync.
        //The Evrilix.CloudFilter.Net handles this by not actually doing
        //anything(*).
        //This is intended to be favourable for the moment since we don't support
        //symbolic links handling yet and a file added is most likely created/translate by a symbolic link.
        //
        //(*) typically the handle flags are excludeDehydration, excludeCloudEffects,
        //excludeValidation, and skipHydration = true. (https://learn.microsoft.com/en-us/windows/win32/api/winefs/nf-winefs-setinsyncstateexplained)
        _cloudFilterApi.RevertPlaceholder(path);

        //We create a new file which next time it is populated will be uploaded to Evrilix as a new file.
        var newFilePath = _fileOperationWrapper.GetDeconflictingPath(path);
        // Moves the file to a deconflicted name so the original path stays free for the tree's
        // item; the upload below uses the new path, never the old one.
        _fileOperationWrapper.Move(path, newFilePath);

        var result = new ReconcilerHandlerResult()
        {
            OperationRequests =
            [
                new FileOperationRequest(FileOperation.Upload, newFilePath)
            ]
        };

        return Task.FromResult(result);
    }
}
