/*
 * Reconciles a local path with a file tree node that changed remotely by updating the path's cloud
 * placeholder to the node's identity, size and modification time. Directories are skipped.
 * Dehydration is requested only when the file lacks the Offline attribute and its local hash
 * differs from the node's checksum. Every outcome returns an empty list of operation requests, so
 * all work happens through the placeholder update.
 */
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using EvriLix.Shared;
using System;
using System.IO;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule.Services;

internal class ChangedRemotelyHandler: BaseReconcilerHandler
{
    private readonly ICloudFilterApi _cloudFilterApi;
    private readonly IFileOperationWrapper _fileOperationWrapper;

    public ChangedRemotelyHandler(ReconciledFileInfo info, ICloudFilterApi cloudFilterApi, IFileOperationWrapper fileOperationWrapper) : base(info)
    {
        _cloudFilterApi = cloudFilterApi;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public override ReconcilerAction Action { get => ReconcilerAction.ChangedRemotely; }

    public override async Task<ReconcilerHandlerResult> Reconcile(string path, ReconciliationState reconciliationState)
    {
        // A directory at the path gets no placeholder update, even though the node is treated as a
        // file below.
        if (_fileOperationWrapper.DirectoryExists(path))
        {
            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        var node = (FileTreeFile)Node;
        // The node's ModTime is in Unix seconds and is converted to a file time for the
        // placeholder's last write time.
        var lastWriteTime = node.ModTime.FromUnixTimeSecondsToFileTime();
        var placeholderUpdateData = new PlaceholderUpdateData
        {
            FileIdentity = new FileIdentity
            {
                Id = node.Id,
                LockerId = node.LockerId,
                ModTime = node.ModTime,
            },
            FileMetadata = new CfFsMetadata
            {
                FileInfo = FileBasicInfo.Current with
                {
                    LastWriteTime = lastWriteTime,
                },
                FileSize = node.Size,
            },
            PerformDehydration = false,
            UpdateFlags = CfUpdateFlags.FileSizeAndModificationTime,
        };

        // With the Offline attribute set, only the metadata is updated and no hash is computed.
        if ((_fileOperationWrapper.GetAttributes(path) & FileAttributes.Offline) != 0)
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);

            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        var checksum = node.Checksum;
        // The local content is hashed and converted to the tree's checksum format, then compared
        // without regard to case.
        var actualChecksum = await _fileOperationWrapper.GetHashAsync(path);
        var actualTreeChechsum = actualChecksum.ToFileTreeChecksum();
        if (actualTreeChechsum.Equals(checksum, StringComparison.OrdinalIgnoreCase))
        {
            _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);

            return new ReconcilerHandlerResult { OperationRequests = [] };
        }

        // The local content differs from the node, so the same update also requests dehydration.
        placeholderUpdateData.PerformDehydration = true;

        _cloudFilterApi.UpdatePlaceholder(path, placeholderUpdateData);

        return new ReconcilerHandlerResult { OperationRequests = [] };
    }
}
