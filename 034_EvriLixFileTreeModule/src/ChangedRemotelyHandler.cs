using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.FileTreeModule;

/// <summary>
/// Applies remote changes to the local placeholder, keeping local bytes when they already match and
/// dehydrating otherwise.
/// </summary>
internal class ChangedRemotelyHandler : BaseReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public ChangedRemotelyHandler(ReconciledFileInfo info, ICloudFilterApi cloudFilterApi, IFileOperationWrapper fileOperationWrapper)
        : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public override ReconcilerAction Action => ReconcilerAction.ChangedRemotely;

    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // Empty Directory - nothing to do.
        if (_fileOperationWrapper.DirectoryExists(path))
        {
            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };
        }

        // The node is assumed to be a file once directories have returned early.
        var file = (FileTreeFile)Node!;

        var modTime = file.ModTime.FromUnixTimeSecondsToFileTime();

        // Built with dehydration off; only the mismatching-content path below turns it on.
        var placeholderUpdateData = new PlaceholderUpdateData<FileIdentity>()
        {
            FileIdentity = new FileIdentity()
            {
                Id = file.Id,
                LockerId = file.LockerId,
                ModTime = file.ModTime
            },
            FileMetadata = new CfFsMetadata()
            {
                FileSize = file.Size,
                FileInfo = FileBasicInfo.Current with
                {
                    LastWriteTime = modTime
                }
            },
            UpdateFlags = CfUpdateFlags.AlwaysFullUpdate,
            PerformDehydration = false
        };

        var attributes = _fileOperationWrapper.GetAttributes(path);
        var isDehydrated = (attributes & FileAttributesEx.Offline) != 0;

        // This can only mean that we are already processing this file in the background, and it hasn't been properly uploaded
        // to API via CS yet. In that case we don't mark it as Conflict because it will cause an upload with file copy and update
        // action messages from CS. Instead, if we find and connect with that ongoing process, it will update the file after we
        // resolve the conflict locally. If we don't find it, then we will still keep a copy as Conflict handling is normal there.
        // All this to try to prevent situations where we have a pile of conflict duplicates piling up.
        // Complex workflow that's not fully documented may lead to more cases of this.
        // This scenario was observed that the local machine went into dormant sleep and the remote machine overwrote the file normally
        // while the local version was being sent into CS, but the process got interrupted due to local machine being blocked.
        if (isDehydrated)
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);
            
            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };            
        }

        var checksum = file.Checksum;
        var itemHash = (await _fileOperationWrapper.GetHashAsync(path)).ToFileTreeChecksum();
        var comparisonResult = itemHash.Equals(checksum, StringComparison.OrdinalIgnoreCase);

        // This can only mean that we processed the file before and found its match, but since we did not update its state and modtime before,
        // we need to do it now to prevent further infinite loop checks and incorrect upload actions.
        // On other situations files are being overwritten and are queued for re-download, but they are not properly dehydrated, and same
        // infinite loop checks begin.
        if (comparisonResult)
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);

            return new ReconcilerHandlerResult()
            {
                OperationRequests = []
            };
        }
        
        // The local bytes differ from the remote checksum, so the placeholder is dehydrated and
        // the new content is fetched on next access.
        placeholderUpdateData.PerformDehydration = true;
        _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);
        
        return new ReconcilerHandlerResult()
        {
            OperationRequests = []
        };
    }
}
