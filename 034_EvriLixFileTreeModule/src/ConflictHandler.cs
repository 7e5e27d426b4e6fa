/*
 * Resolves a conflict for one local item. Directories and dehydrated files, those with the Offline
 * attribute, are handed to the ChangedRemotely handler that the factory returns for the same path
 * and state. Any other file is reverted from a placeholder, moved to a deconflicted name, and
 * returned as a CreateFile request for that new path.
 */
using System.IO;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ConflictHandler : BaseReconcilerHandler
{
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IReconcilerHandlerFactory _handlerFactory;

    public ConflictHandler(
        ReconciledFileInfo info,
        IFileOperationWrapper fileOperationWrapper,
        ICloudFilterApi cloudFilterApi,
        IReconcilerHandlerFactory handlerFactory)
        : base(info)
    {
        _fileOperationWrapper = fileOperationWrapper;
        _cloudFilterApi = cloudFilterApi;
        _handlerFactory = handlerFactory;
    }

    public override ReconcilerAction Action => ReconcilerAction.Conflict;

    public override Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Considering that directories are not placeholders (for now) and
        // dehydrated placeholders can be "true conflicts", we need to handle this case as ChangedOnRemote
        if (IsDirectory ||
            _fileOperationWrapper.GetAttributes(path).HasFlag(FileAttributes.Offline))
        {
            // The delegate's task is returned directly, so its requests and flags become this
            // handler's result unchanged.
            return _handlerFactory.GetFor(new FileSystemItem
            {
                Path = path,
                IsDirectory = IsDirectory,
            }, ReconcilerAction.ChangedRemotely).Reconcile(path, reconciliationState);
        }

        // The placeholder is reverted before the move, so the file under the new name is a plain
        // local file with no placeholder identity.
        _cloudFilterApi.RevertPlaceholder(path);
        var newPath = _fileOperationWrapper.GetDeconflictingPath(path);
        _fileOperationWrapper.Move(path, newPath);
        return Task.FromResult(new ReconcilerHandlerResult
        {
            OperationRequests = [new FileOperationRequest(FileOperation.CreateFile, newPath)],
        });
    }
}
