/*
 * Runs one add-node request from start to finish: it opens the file handle with retry, prepares
 * the job, uploads it, closes the handle, passes a sync barrier and a debug delay, updates the
 * placeholder, and finalizes the job. The outcome is reported as a RemoteNodeResult whose Success
 * flag is true only on the last path. If preparation fails, no job exists and nothing is
 * finalized; each failure path after the upload finalizes the job before returning. A sharing
 * violation raised anywhere in the try becomes a failed result.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Win32.Foundation;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.V4.JobPools.Upload;

internal class UploadJobProcessor : IUploadJobProcessor
{
    private readonly IFileUploadPrepareService _fileUploadPrepareService;
    private readonly IFileUploadService _fileUploadService;
    private readonly IFinalizeJobService<UploadJobV4> _finalizeJobService;
    private readonly IJobPlaceholderUpdaterV4 _jobPlaceholderUpdater;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    private readonly ILogger<UploadJobProcessor> _logger;

    public UploadJobProcessor(
        IFileUploadPrepareService fileUploadPrepareService,
        IFileUploadService fileUploadService,
        IFinalizeJobService<UploadJobV4> finalizeJobService,
        IJobPlaceholderUpdaterV4 jobPlaceholderUpdater,
        ISyncRootPathProvider syncRootPathProvider,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        ILogger<UploadJobProcessor> logger)
    {
        _fileUploadPrepareService = fileUploadPrepareService;
        _fileUploadService = fileUploadService;
        _finalizeJobService = finalizeJobService;
        _jobPlaceholderUpdater = jobPlaceholderUpdater;
        _syncRootPathProvider = syncRootPathProvider;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;
        _logger = logger;
    }

    public async Task<RemoteNodeResult> ProcessRequest(AddNodeRequest request, CancellationToken ct)
    {
        try
        {
            // Declared outside the using block so the job stays available after the handle is
            // closed.
            UploadJobV4 uploadJob;

            // The handle covers only preparation and upload; it is closed before the placeholder
            // is updated.
            using (SafeWin32FileHandle handle = await RemoteJobHelpers.OpenHandleWithRetry(
                _syncRootPathProvider, request.FileSystemEntry.FileId, _logger, ct))
            {
                // Step 1: Prepare upload job (Async I/O inside)
                _logger.LogDebug("Preparing upload for `{Path}`", request.FullPath);
                var prepareResult = await _fileUploadPrepareService.PrepareUploadJob(request, handle, ct);

                // The second arm carries the exception returned by the prepare service; no job was
                // created, so nothing is finalized.
                if (prepareResult.IsT1)
                {
                    _logger.LogDebug("Upload preparation failed: {Error}", prepareResult.AsT1.Message);
                    return new RemoteNodeResult { ResultNode = null, Failure = prepareResult.AsT1, FileSystemPath = request.FullPath, Success = false };
                }

                uploadJob = prepareResult.AsT0;

                // Step 2: Upload to server (Async I/O inside)
                _logger.LogDebug("Uploading `{Path}`", request.FullPath);
                await _fileUploadService.Upload(uploadJob, handle);

                // Cancellation by the upload service can leave Failure null, so both conditions
                // are checked; in that case the result's Failure is null.
                if (uploadJob.Failure is not null || uploadJob.IsCancelled)
                {
                    _logger.LogDebug("Upload failed or cancelled: {Error}", uploadJob.Failure?.Message ?? "cancelled");
                    _finalizeJobService.FinalizeJob(uploadJob);
                    return new RemoteNodeResult { ResultNode = null, Failure = uploadJob.Failure, FileSystemPath = request.FullPath, Success = false };
                }
            } // End of I/O section — handle closed

            // Sync barrier + debug delay between AddNode completion and the placeholder update.
            await _syncBarrier.CheckAsync(SyncBarrierPoint.UploadPostAddNodeBeforePlaceholder, CancellationToken.None).ConfigureAwait(false);
            // Both the barrier and the delay receive CancellationToken.None, so ct does not cut
            // them short once AddNode has completed.
            await _debugDelayService.DelayAsync(DebugDelayPoint.UploadPostAddNodeBeforePlaceholder, CancellationToken.None).ConfigureAwait(false);

            // Step 3: Update placeholder after the upload itself completes.
            _logger.LogDebug("Updating placeholder after upload");
            try
            {
                // Failure was null when the handle closed, so a Failure seen afterwards was set
                // during the placeholder step or the barrier that follows it.
                await _jobPlaceholderUpdater.UpdatePlaceholder(uploadJob).ConfigureAwait(false);
            }
            catch (MetadataNotWrittenException ex)
            {
                // Unlike the other failures, this result keeps CreatedNode, because the node
                // already exists on the server.
                uploadJob.Failure = ex;
                _finalizeJobService.FinalizeJob(uploadJob);
                return new RemoteNodeResult
                {
                    ResultNode = uploadJob.CreatedNode,
                    Failure = ex,
                    FileSystemPath = request.FullPath,
                    Success = false,
                };
            }

            // The second barrier point comes after the placeholder update and before the failure
            // check.
            await _syncBarrier.CheckAsync(SyncBarrierPoint.UploadPostAddNodeAfterPlaceholder, CancellationToken.None).ConfigureAwait(false);

            if (uploadJob.Failure is not null)
            {
                _logger.LogDebug("Placeholder update failed: {Error}", uploadJob.Failure.Message);
                _finalizeJobService.FinalizeJob(uploadJob);
                return new RemoteNodeResult { ResultNode = null, Failure = uploadJob.Failure, FileSystemPath = request.FullPath, Success = false };
            }

            // On success the job is finalized before the result is built, and
            // NeedsReReconciliation is passed on only in this result.
            _finalizeJobService.FinalizeJob(uploadJob);
            _logger.LogDebug("Upload completed for `{Path}`", request.FullPath);
            return new RemoteNodeResult
            {
                ResultNode = uploadJob.CreatedNode,
                Failure = uploadJob.Failure,
                FileSystemPath = request.FullPath,
                Success = true,
                NeedsReReconciliation = uploadJob.NeedsReReconciliation,
            };
        }
        catch (IOException ex) when (NativeExceptions.IsWin32Error(ex.HResult, WIN32_ERROR.ERROR_SHARING_VIOLATION))
        {
            // File locked by another program
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = new Exception("Upload failed because the file was modified by another program.", ex),
                FileSystemPath = request.FullPath,
                Success = false
            };
        }
    }
}
