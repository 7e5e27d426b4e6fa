/*
 * Creates, updates, converts, reverts and pins cloud-filter placeholders for files in the sync
 * root. Most operations resolve a FileId to a handle through the path provider, call the cloud
 * filter wrapper or the CfApi functions directly with that handle, and dispose the handle before
 * returning. CreateAsync handles a name collision in one of two ways: it updates an existing
 * placeholder for the same node, or it moves the other item aside and retries once. UpdateAsync
 * folds marking in sync, a USN guard, metadata and dehydration into a single UpdatePlaceholder
 * call. The Task-returning methods do their work synchronously and return completed tasks.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal sealed class PlaceholderService : IPlaceholderService
{
    private readonly ICloudFilterApiV4 _cloudFilterApi;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly IFileOperationWrapper _fileOps;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly ILogger<PlaceholderService> _logger;

    public PlaceholderService(
        ICloudFilterApiV4 cloudFilterApi,
        ISyncRootPathProvider pathProvider,
        IFileOperationWrapper fileOps,
        IPathHashConverter pathHashConverter,
        ILogger<PlaceholderService> logger)
    {
        _cloudFilterApi = cloudFilterApi;
        _pathProvider = pathProvider;
        _fileOps = fileOps;
        _pathHashConverter = pathHashConverter;
        _logger = logger;
    }

    public Task CreateAsync(Node node, LocalPath parentPath, FileIdentityV4 identity, CancellationToken ct)
    {
        // The name is rewritten before the path is built, so the collision check and the created
        // placeholder use the same name.
        node = node with { Name = LocalName.ForNewReplica(node) };
        var path = parentPath.Combine(node.Name);
        // Creates a one-node batch; First() takes its single result, whose failure is carried in
        // Exception rather than thrown.
        var result = _cloudFilterApi.CreatePlaceholdersV4([node], parentPath).First();

        // CreatePlaceholders fails with ERROR_ALREADY_EXISTS when an item is already at the path.
        // A placeholder for the same node is updated; any other item moves aside.
        if (result.Exception is COMException comException && NativeExceptions.IsWin32Error(comException, WIN32_ERROR.ERROR_ALREADY_EXISTS))
        {
            if (IsExistingPlaceholderForSameNode(path, node.NodeId))
            {
                _logger.LogInformation("Item at `{Path}` is already a placeholder for node {NodeId}, updating identity", _pathHashConverter.GetHashedPath(path), node.NodeId);

                // The file id is read from the path and then reopened by id with read and write
                // access, so the identity can be updated in place.
                var fileId = _fileOps.GetFileId(path);
                using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.GenericWrite | DesiredAccess.GenericRead, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
                // Marks the existing placeholder in sync with the new identity and the node's
                // modification time and size, without creating a placeholder.
                _cloudFilterApi.UpdatePlaceholder(handle, new PlaceholderUpdateData<FileIdentityV4>
                {
                    FileIdentity = identity,
                    UpdateFlags = CfUpdateFlags.MarkInSync,
                    FileMetadata = new CfFsMetadata
                    {
                        FileInfo = FileBasicInfo.WithLastWriteTime(node.ModTime),
                        FileSize = node.Size,
                    },
                });
                return Task.CompletedTask;
            }

            _logger.LogWarning("Item already exists at `{Path}`, moving collider, NodeId={NodeId}", _pathHashConverter.GetHashedPath(path), node.NodeId);

            // The collider moves to a deconflicting path and creation is retried once. A failure
            // of any kind on the retry is thrown below.
            var newPath = _fileOps.GetDeconflictingPath(path);
            _fileOps.Move(path, newPath);

            result = _cloudFilterApi.CreatePlaceholdersV4([node], parentPath).First();
        }

        if (result.Exception is not null)
        {
            throw result.Exception;
        }

        return Task.CompletedTask;
    }

    /// <returns>whether the placeholder was marked in sync.</returns>
    /// <remarks>
    /// <paramref name="expectedUsn"/>: when set, the placeholder is only marked in sync while its
    /// USN still matches.
    /// <paramref name="dehydrate"/>: the placeholder is also dehydrated when it is marked in sync;
    /// a read-only file is made writable first.
    /// </remarks>
    public Task<bool> UpdateAsync(FileId fileId, Node node, FileIdentityV4 identity, CancellationToken ct, Usn expectedUsn = default, bool dehydrate = false, bool markInSync = true)
    {
        // Dehydration opens with only WriteAttributes access and without delete sharing; other
        // updates use read and write access with full sharing.
        var desiredAccess = dehydrate ? DesiredAccess.WriteAttributes : DesiredAccess.GenericWrite | DesiredAccess.GenericRead;
        var fileShare = dehydrate ? FileShare.Read | FileShare.Write : FileShare.Read | FileShare.Write | FileShare.Delete;
        var clearedReadOnly = false;

        if (dehydrate)
        {
            // The read-only attribute is cleared by path on a separate zero-access handle before
            // the main handle is opened.
            using var previewHandle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
            if ((_fileOps.GetAttributes(previewHandle) & FileAttributes.ReadOnly) != 0)
            {
                _fileOps.ClearReadOnlyAttribute(_fileOps.GetFilePathByHandle(previewHandle));
                clearedReadOnly = true;
            }
        }

        using var handle = _pathProvider.OpenHandle(fileId, desiredAccess, fileShare, followsFinalSymlink: true, blockForDehydration: false);
        var usnRecord = _fileOps.GetUsn(handle);
        // Clearing read-only changes the file and advances its USN, so that case counts as a
        // match. An expected USN of Usn.Zero, the default, turns the check off.
        var matchesUsn = clearedReadOnly || expectedUsn == Usn.Zero || usnRecord.Usn == expectedUsn.Value;
        var synchronize = markInSync && matchesUsn;
        // Tests the EXCLUDED bit from the extended attributes to detect an excluded pin.
        var pinnedDehydration = ((int)_fileOps.GetAttributes(handle) & (int)FileAttributesEx.EXCLUDED) != 0;
        // Example: markInSync with expected USN 50 and actual 60 on a non-excluded file returns
        // false with no update. If the file is excluded, the update still runs with no flags, but
        // with metadata, and returns false.
        if (markInSync && !matchesUsn && !pinnedDehydration)
        {
            return Task.FromResult(false);
        }

        var updateFlags = synchronize ? CfUpdateFlags.MarkInSync : CfUpdateFlags.None;

        // Dehydration is requested only together with MarkInSync, so an update that fails the USN
        // guard or has markInSync false never dehydrates.
        if (dehydrate && synchronize)
        {
            updateFlags |= CfUpdateFlags.Dehydrate;
        }

        var hasMetadata = synchronize || pinnedDehydration;
        // Identity is always written. Metadata is sent only when marking in sync or when the file
        // is excluded.
        _cloudFilterApi.UpdatePlaceholder(handle, new()
        {
            FileIdentity = identity,
            UpdateFlags = updateFlags,
            FileMetadata = hasMetadata ? new CfFsMetadata
            {
                FileInfo = FileBasicInfo.WithLastWriteTime(node.ModTime),
                FileSize = node.Size,
            } : null,
        });

        // The result is true only when MarkInSync was part of the update.
        return Task.FromResult(synchronize);
    }

    public Task ConvertToPlaceholderAsync(FileId fileId, Node node, FileIdentityV4 identity, CancellationToken ct, bool markInSync = true)
    {
        // Only read sharing is allowed, so no other writer or deleter can hold the file during
        // conversion.
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.GenericWrite | DesiredAccess.GenericRead, FileShare.Read, followsFinalSymlink: true, blockForDehydration: false);
        _cloudFilterApi.ConvertToPlaceholder(handle, identity, markInSync: markInSync);
        return Task.CompletedTask;
    }
    public void ConvertToExcludedPlaceholder(FileId fileId)
    {
        // Excluded files must never carry placeholder identity.
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.GenericWrite | DesiredAccess.GenericRead, FileShare.Read, followsFinalSymlink: true, blockForDehydration: false);
        // Passes the default identity and never marks the result in sync.
        _cloudFilterApi.ConvertToPlaceholder(handle, default, markInSync: false);
    }
    /// <summary>
    /// Reverts only items that return placeholder info or fail with invalid metadata. A plain file,
    /// where the info is null, is left unchanged.
    /// </summary>
    public Task StripIdentityAsync(FileId fileId, CancellationToken ct)
    {
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.GenericWrite | DesiredAccess.GenericRead, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);

        bool hasValidInfo;
        try
        {
            hasValidInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle) is not null;
        }
        catch (InvalidPlaceholderMetadataException)
        {
            // A placeholder with invalid metadata is reverted as well.
            hasValidInfo = true;
        }

        if (hasValidInfo)
        {
            // ThrowOnFailure turns a failing HRESULT from the revert into an exception.
            PInvoke.CfRevertPlaceholder(handle, CF_REVERT_FLAGS.CF_REVERT_FLAG_NONE).ThrowOnFailure();
        }

        return Task.CompletedTask;
    }

    public void SetExcludedPinState(FileId fileId)
    {
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
        // The excluded pin state is applied recursively to the item and everything below it.
        PInvoke.CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_EXCLUDED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_RECURSE).ThrowOnFailure();
    }

    public bool ClearExcludedPinState(FileId fileId)
    {
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
        // Resets only this item to the unspecified pin state, without recursion.
        PInvoke.CfSetPinState(handle, CF_PIN_STATE.CF_PIN_STATE_UNSPECIFIED, CF_SET_PIN_FLAGS.CF_SET_PIN_FLAG_NONE).ThrowOnFailure();
        // Returns true when the item no longer has the excluded attribute after the reset, and
        // false when it still does.
        return !_fileOps.GetAttributes(handle).IsExcluded();
    }

    public void SetPinState(FileId fileId, FilePinState pinState)
    {
        using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
        _cloudFilterApi.SetPinState(handle, pinState);
    }

    /// <summary>True when <paramref name="path"/> is an existing placeholder whose identity carries
    /// node <paramref name="nodeId"/>; false otherwise.</summary>
    private bool IsExistingPlaceholderForSameNode(LocalPath path, Guid nodeId)
    {
        try
        {
            // A missing or invalid item is not a placeholder for the node, so the caller moves it
            // aside and retries creation.
            if (!_fileOps.ValidItemExists(path))
            {
                return false;
            }

            var fileId = _fileOps.GetFileId(path);
            using var handle = _pathProvider.OpenHandle(fileId, DesiredAccess.Zero, FileShare.Read | FileShare.Write | FileShare.Delete, followsFinalSymlink: true, blockForDehydration: false);
            var basicInfo = _cloudFilterApi.GetBasicPlaceholderInfo(handle);
            // Matches only when placeholder info exists and its identity carries the same node id.
            return basicInfo is not null && basicInfo.FileIdentity.NodeId == nodeId;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
        {
            _logger.LogInformation(ex, "Failed to check existing placeholder for node {NodeId}, treating as collider", nodeId);
            return false;
        }
    }
}
