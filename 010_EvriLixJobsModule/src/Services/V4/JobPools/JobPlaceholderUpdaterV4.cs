/*
 * Writes the outcome of finished update and upload jobs back to the local file as a cloud-filter
 * placeholder, then marks the journal node. Each public overload checks that its node is set,
 * calls UpdatePlaceholderForJob, and marks the node only when the job ended with no Failure.
 * UpdatePlaceholderForJob turns file-system, COM and sharing errors into the job's
 * NeedsReReconciliation flag, its Failure, or a MetadataNotWrittenException. Beneath it, the file
 * is opened by id with sharing-violation retries, its USN is compared with the job's, the sync
 * barrier is awaited, and the placeholder is updated or converted. A true result from that chain
 * means the item needs re-reconciliation.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Enums;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.V4.JobPools;

/// <inheritdoc />
internal class JobPlaceholderUpdaterV4(
    ICloudFilterApiV4 cloudFilterApi,
    IFileOperationWrapper fileOperationWrapper,
    IPathHashConverter pathHashConverter,
    ISyncRootPathProvider pathProvider,
    ISyncBarrier syncBarrier,
    IRalveRiaJournalNodeOperations nodeOperations,
    IExceptionHandler<JobPlaceholderUpdaterV4> exceptionHandler,
    ILogger<JobPlaceholderUpdaterV4> logger)
    : IJobPlaceholderUpdaterV4
{
    private readonly ICloudFilterApiV4 _cloudFilterApi = cloudFilterApi;

    private readonly IFileOperationWrapper _fileOperationWrapper = fileOperationWrapper;

    private readonly IPathHashConverter _pathHashConverter = pathHashConverter;

    private readonly ISyncRootPathProvider _pathProvider = pathProvider;

    /// <summary>
    /// Awaited just before the in-sync mark so the placeholder write can be held at that point.
    /// </summary>
    private readonly ISyncBarrier _syncBarrier = syncBarrier;

    // Marks the node once its placeholder has been updated.
    private readonly IRalveRiaJournalNodeOperations _nodeOperations = nodeOperations;

    private readonly IExceptionHandler<JobPlaceholderUpdaterV4> _exceptionHandler = exceptionHandler;

    private readonly ILogger<JobPlaceholderUpdaterV4> _logger = logger;

    /// <inheritdoc />
    public async Task UpdatePlaceholder(UpdateJobV4 updateJob)
    {
        // This check sits outside the try, so a missing node reaches the caller as
        // InvalidOperationException rather than being mapped onto the job.
        if (updateJob.UpdatedNode is null)
        {
            throw new InvalidOperationException("The node has to be set to update the placeholder for the update job.");
        }

        try
        {
            // Size and basic file info are only sent when content changed; a metadata-only update
            // passes null and leaves them alone.
            await UpdatePlaceholderForJob(
                    updateJob,
                    updateJob.UpdatedNode,
                    updateJob.FileId,
                    updateJob.Usn,
                    updateJob.IsContentChanged
                        ? new CfFsMetadata
                        {
                            FileSize = updateJob.UpdatedNode.Size,
                            FileInfo = FileBasicInfo.Current,
                        }
                        : null)
                .ConfigureAwait(false);
        }
        catch (MetadataNotWrittenException)
        {
            // MetadataNotWrittenException is already handled; the placeholder was not written, so skip the post-update mark
            return;
        }

        // UpdatePlaceholderForJob records unexpected errors in Failure instead of throwing, so
        // this check is what keeps a failed write from being marked.
        if (updateJob.Failure is not null)
        {
            // Failed → skip post-update mark
            return;
        }

        // Post-update mark of the node.
        try
        {
            // The local file id is recorded on the node only after the placeholder has been
            // written.
            await _nodeOperations.MarkNode(
                    updateJob.UpdatedNode,
                    new LocalNodeInfo { FileId = updateJob.FileId },
                    localName: null)
                .ConfigureAwait(false);
        }
        catch (ConstraintViolationException ex)
        {
            // The node vanished before it could be marked; flag the job for re-reconciliation.
            _logger.LogInformation(
                ex,
                "Node `{NodeId}` vanished before post-update mark; flagging for re-reconciliation",
                updateJob.UpdatedNode.NodeId);
            // The job is flagged rather than failed, so the item is picked up again by the next
            // reconcile round.
            updateJob.NeedsReReconciliation = true;
        }
    }

    /// <inheritdoc />
    public async Task UpdatePlaceholder(UploadJobV4 uploadJob)
    {
        if (uploadJob.CreatedNode is null)
        {
            throw new InvalidOperationException("The node has to be set to update the placeholder for the upload job.");
        }

        // Unlike the update overload, metadata is always sent here and MetadataNotWrittenException
        // is not caught, so it reaches the caller.
        await UpdatePlaceholderForJob(
                uploadJob,
                uploadJob.CreatedNode,
                uploadJob.FileId,
                uploadJob.Usn,
                new CfFsMetadata
                {
                    FileSize = uploadJob.CreatedNode.Size,
                    FileInfo = FileBasicInfo.Current,
                })
            .ConfigureAwait(false);

        // A Failure set inside UpdatePlaceholderForJob lands here, because that method catches
        // general errors instead of rethrowing them.
        if (uploadJob.Failure is not null)
        {
            // Failed → skip post-update mark.
            return;
        }

        // Post-update mark of the node — see UpdatePlaceholder(UpdateJobV4).
        try
        {
            await _nodeOperations.MarkNode(
                    uploadJob.CreatedNode,
                    new LocalNodeInfo { FileId = uploadJob.FileId },
                    localName: null)
                .ConfigureAwait(false);
        }
        catch (ConstraintViolationException ex)
        {
            _logger.LogInformation(
                ex,
                "Node `{NodeId}` vanished before mark could complete; flagging for re-reconciliation",
                uploadJob.CreatedNode.NodeId);
            uploadJob.NeedsReReconciliation = true;
        }
    }

    private async Task UpdatePlaceholderForJob(JobV4 job, Node node, FileId fileId, Usn usn, CfFsMetadata? fsMetadata)
    {
        var hashedPath = this._pathHashConverter.GetHashedPath(job.FileSystemPath);

        try
        {
            // A true result comes from a USN mismatch or a concurrent revert. It only ever sets
            // the flag and never clears one set earlier.
            var needsReReconciliation = await UpdatePlaceholderByFileId(node, fileId, usn, fsMetadata)
                .ConfigureAwait(false);
            if (needsReReconciliation)
            {
                job.NeedsReReconciliation = true;
            }
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException or IOException or UnauthorizedAccessException)
        {
            // The item is opened by file id, so the error may be transient while the path still
            // exists. Only a vanished path is treated as metadata not written.
            if (this._fileOperationWrapper.ValidItemExists(job.FileSystemPath))
            {
                _logger.LogWarning(
                    "File `{HashedPath}` couldn't update the placeholder; path still exists, flagging for re-reconciliation. NodeId={NodeId}",
                    hashedPath,
                    node.NodeId);
                job.NeedsReReconciliation = true;
            }
            else
            {
                _logger.LogWarning(
                    "File `{HashedPath}` doesn't exist anymore, couldn't update the placeholder. NodeId={NodeId}",
                    hashedPath,
                    node.NodeId);

                // Both public overloads stop at this exception before marking the node. The update
                // overload swallows it, and the upload overload lets it propagate.
                throw new MetadataNotWrittenException(hashedPath, e);
            }
        }
        catch (COMException comException) when (comException.AsCfApiError() == CfApiError.CLOUD_FILTER_E_NOT_UNDER_SYNC_ROOT)
        {
            // The file is no longer under the sync root.
            _logger.LogWarning(
                "File `{HashedPath}` is no longer under the sync root, couldn't update the placeholder. NodeId={NodeId}",
                hashedPath,
                node.NodeId);
            // If the path still exists, the method just returns without flagging the job or
            // setting Failure.
            if (!_fileOperationWrapper.ValidItemExists(job.FileSystemPath))
            {
                throw new MetadataNotWrittenException(hashedPath, comException);
            }
        }
        catch (Win32Exception win32Ex) when (ExceptionHelper.IsSharingViolation(win32Ex))
        {
            // A sharing violation reaches here only after UpdatePlaceholderByFileId has used its
            // last attempt.
            job.NeedsReReconciliation = true;
            _logger.LogWarning(
                "File `{HashedPath}` is locked, couldn't update the placeholder. NodeId={NodeId}",
                hashedPath,
                node.NodeId);
        }
        catch (Exception e)
        {
            // Recording the error in Failure is what makes the callers skip the post-update node
            // mark.
            job.Failure = e;
            this._exceptionHandler.HandleAsError(e, $"Failed to post-process the job for `{hashedPath}`. NodeId: `{node.NodeId}`. Sequence: `{node.Reference.Sequence}`");
        }
    }

    private async Task<bool> UpdatePlaceholderByFileId(Node node, FileId fileId, Usn expectedUsn, CfFsMetadata? fsMetadata)
    {
        // A node without a mounted root gets Guid.Empty and sequence 0 in the identity.
        var newFileIdentity = new FileIdentityV4
        {
            NodeId = node.NodeId,
            JournalId = node.Reference.JournalId,
            Sequence = node.Reference.Sequence,
            MountedRootJournalId = node.MountedRoot?.JournalId ?? Guid.Empty,
            MountedRootSequence = node.MountedRoot?.Sequence ?? 0,
        };

        // Open the handle with retry for sharing violations.
        const int maxRetries = 5;
        // The retry filter fails on attempt 5, so the fifth sharing violation propagates to
        // UpdatePlaceholderForJob. Any other exception escapes on its first occurrence.
        for (var attempt = 1; attempt <= maxRetries; attempt++)
        {
            try
            {
                return await UpdatePlaceholderCore(fileId, newFileIdentity, expectedUsn, fsMetadata, node.NodeId)
                    .ConfigureAwait(false);
            }
            catch (Win32Exception win32Ex) when (ExceptionHelper.IsSharingViolation(win32Ex) && attempt < maxRetries)
            {
                _logger.LogDebug(
                    "Sharing violation on placeholder update for `{FileId}`, retry {Attempt}/{Max}",
                    fileId,
                    attempt,
                    maxRetries);
                // The delay grows linearly: 200, 400, 600 and 800 ms after attempts 1 to 4, about
                // 2 seconds in total.
                await Task.Delay(200 * attempt).ConfigureAwait(false);
            }
        }

        return false;
    }

    private async Task<bool> UpdatePlaceholderCore(FileId fileId, FileIdentityV4 newFileIdentity, Usn expectedUsn, CfFsMetadata? fsMetadata, Guid nodeId)
    {
        // The handle is resolved from the file id rather than the path, with a zero access mask.
        // Read, write and delete sharing are allowed.
        using var handle = this._pathProvider.OpenHandle(
                fileId,
                // desiredAccess
                0,
                FileShare.ReadWrite | FileShare.Delete,
                true,
                false,
                true,
                false);

        var hasCloudTag = _cloudFilterApi.HasCloudTag(handle);

        // The USN read through this handle is the file's current change stamp. It is compared with
        // the one captured when the job started.
        var currentUsn = _fileOperationWrapper.GetUsn(handle);

        // For example, if the job captured USN 1000 and the file now reports 1050, markInSync is
        // false and the placeholder is written without the in-sync flag.
        var markInSync = currentUsn.Usn == expectedUsn.Value;

        _logger.LogDebug("File `{FileId}` hasCloudTag:`{HasCloudTag}`", fileId, hasCloudTag);

        if (!markInSync)
        {
            _logger.LogInformation("File `{NodeId}` USN changed since job started, will not mark InSync", nodeId);
        }

        // The barrier is checked after the USN comparison but before anything is written to the
        // file.
        await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforeMarkInSync).ConfigureAwait(false);

        // A file that already has a cloud tag is updated in place; one without a tag is converted
        // into a placeholder.
        if (hasCloudTag)
        {
            return UpdatePlaceholder(handle, newFileIdentity, fsMetadata, markInSync, nodeId);
        }

        ConvertToPlaceholder(handle, newFileIdentity, markInSync, nodeId);

        // Conversion reports the need for re-reconciliation only when the USN changed, including
        // when a concurrent conversion was skipped.
        return !markInSync;
    }

    private bool UpdatePlaceholder(SafeHandle handle, FileIdentityV4 newFileIdentity, CfFsMetadata? fsMetadata, bool markInSync, Guid nodeId)
    {
        try
        {
            // Without the in-sync mark, the size and basic info are also withheld, so a file that
            // changed during the job keeps its own metadata.
            _cloudFilterApi.UpdatePlaceholder(
                handle,
                new PlaceholderUpdateData<FileIdentityV4>
                {
                    FileIdentity = newFileIdentity,
                    UpdateFlags = markInSync ? CfUpdateFlags.MarkInSync : CfUpdateFlags.None,
                    FileMetadata = markInSync ? fsMetadata : null,
                });

            // Returns true exactly when the USN moved, so the changed file is reconciled again.
            return !markInSync;
        }
        catch (COMException comEx) when (comEx.AsCfApiError() == CfApiError.CLOUD_FILTER_E_REVERT_IN_PROGRESS)
        {
            // The placeholder lost its cloud tag concurrently; leave it to the next reconcile round.
            _logger.LogInformation(
                "Placeholder for `{NodeId}` was concurrently stripped (likely conflict-copy preservation); deferring to re-reconciliation",
                nodeId);
            // Returning true flags the job for re-reconciliation instead of treating the revert as
            // a failure.
            return true;
        }
    }

    private void ConvertToPlaceholder(SafeHandle handle, FileIdentityV4 newFileIdentity, bool markInSync, Guid nodeId)
    {
        try
        {
            // An ALREADY_IN_SYNC error means another operation converted the file first, so it is
            // logged and ignored.
            _cloudFilterApi.ConvertToPlaceholder(handle, newFileIdentity, markInSync);
        }
        catch (COMException comEx) when (comEx.AsCfApiError() == CfApiError.CLOUD_FILTER_E_ALREADY_IN_SYNC)
        {
            _logger.LogInformation(
                "File `{NodeId}` was already converted to placeholder by concurrent operation, skipping",
                nodeId);
        }
    }
}
