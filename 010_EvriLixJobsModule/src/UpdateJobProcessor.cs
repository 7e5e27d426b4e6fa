/*
 * Runs one update request end to end: it opens a handle by file id, prepares the job, uploads the
 * change, marks the resulting node, then updates the placeholder and finalizes the job. The handle
 * stays open through preparation, upload and marking, and is released before the placeholder step.
 * Each outcome becomes a RemoteNodeResult, with sync barrier checks and debug delays placed
 * between the steps. A sharing violation anywhere in the flow yields a failed result, while other
 * exceptions propagate to the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class UpdateJobProcessor : IUpdateJobProcessor
{
    private readonly IFileUpdatePrepareService _fileUpdatePrepareService;
    private readonly IFileUpdateService _fileUpdateService;
    private readonly IFinalizeJobService<UpdateJobV4> _finalizeJobService;
    private readonly IJobPlaceholderUpdaterV4 _jobPlaceholderUpdater;
    private readonly IRalveRiaJournalNodeOperations _nodeOperations;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly ISyncBarrier _syncBarrier;
    private readonly IDebugDelayService _debugDelayService;
    private readonly ILogger<UpdateJobProcessor> _logger;

    public UpdateJobProcessor(
        IFileUpdatePrepareService fileUpdatePrepareService,
        IFileUpdateService fileUpdateService,
        IFinalizeJobService<UpdateJobV4> finalizeJobService,
        IJobPlaceholderUpdaterV4 jobPlaceholderUpdater,
        IRalveRiaJournalNodeOperations nodeOperations,
        ISyncRootPathProvider syncRootPathProvider,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
        ILogger<UpdateJobProcessor> logger)
    {
        _fileUpdatePrepareService = fileUpdatePrepareService;
        _fileUpdateService = fileUpdateService;
        _finalizeJobService = finalizeJobService;
        _jobPlaceholderUpdater = jobPlaceholderUpdater;
        _nodeOperations = nodeOperations;
        _syncRootPathProvider = syncRootPathProvider;
        _syncBarrier = syncBarrier;
        _debugDelayService = debugDelayService;
        _logger = logger;
    }

    public async Task<RemoteNodeResult> ProcessRequest(UpdateNodeRequest request, CancellationToken ct)
    {
        try
        {
            UpdateJobV4 updateJob;

            // The file is opened by its FileId, not by CurrentPath, and the single handle is
            // shared by preparation, upload and marking.
            using (var handle = await RemoteJobHelpers.OpenHandleWithRetry(
                       _syncRootPathProvider, request.FileSystemEntry.FileId, _logger, ct))
            {
                _logger.LogDebug("Preparing update for `{Path}`", request.CurrentPath);

                var prepareResult = await _fileUpdatePrepareService.PrepareUpdateJob(request, handle, ct);

                // IsT1 is the Exception case; no job exists yet, so nothing is finalized.
                if (prepareResult.IsT1)
                {
                    _logger.LogDebug("Update preparation failed: {Error}", prepareResult.AsT1.Message);
                    return new RemoteNodeResult
                    {
                        ResultNode = null,
                        Failure = prepareResult.AsT1,
                        FileSystemPath = request.CurrentPath,
                        Success = false
                    };
                }

                updateJob = prepareResult.AsT0;

                // This check uses the request's token, unlike the later barrier checks, which take
                // none.
                await _syncBarrier.CheckAsync(SyncBarrierPoint.CombinedPreferParentMatch, ct).ConfigureAwait(false);
                _logger.LogDebug("Uploading update for `{Path}`", request.CurrentPath);

                // The outcome of Update is read back from the job through Failure, IsCancelled and
                // UpdatedNode, not from a return value.
                await _fileUpdateService.Update(updateJob, handle);

                // A job cancelled through its handle can have no Failure, so the result's Failure
                // may be null here while Success is still false.
                if (updateJob.Failure is not null || updateJob.IsCancelled)
                {
                    _logger.LogDebug("Update upload failed or cancelled: {Error}", updateJob.Failure?.Message ?? "cancelled");
                    _finalizeJobService.FinalizeJob(updateJob);
                    return new RemoteNodeResult
                    {
                        ResultNode = null,
                        Failure = updateJob.Failure,
                        FileSystemPath = updateJob.FileSystemPath,
                        Success = false
                    };
                }

                if (updateJob.UpdatedNode is { } updatedNode)
                {
                    try
                    {
                        // The node is marked with the local file id while the handle is still
                        // open. A ConstraintViolationException is logged and ignored, leaving the
                        // update successful, and any other exception propagates.
                        await _nodeOperations.MarkNode(updatedNode, localNodeInfo: new LocalNodeInfo { FileId = updateJob.FileId })
                            .ConfigureAwait(false);
                    }
                    catch (ConstraintViolationException ex)
                    {
                        _logger.LogInformation(ex,
                            "Post-UpdateNode MarkNode skipped for `{NodeId}` (entry no longer resolves); deferring to reconcile",
                            updatedNode.NodeId);
                    }
                }
            }

            // The handle has been disposed by this point; the job is finalized on both the failure
            // path and the success path below.
            await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforeFinalizeJob).ConfigureAwait(false);
            await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeFinalize).ConfigureAwait(false);

            _logger.LogDebug("Updating placeholder after update");
            await _jobPlaceholderUpdater.UpdatePlaceholder(updateJob).ConfigureAwait(false);
            await _syncBarrier.CheckAsync(SyncBarrierPoint.AfterClosePlaceholder).ConfigureAwait(false);

            // Failure is read again after the placeholder step. When it is set, the job is still
            // finalized, but the result reports failure.
            if (updateJob.Failure is not null)
            {
                _logger.LogDebug("Placeholder update failed: {Error}", updateJob.Failure.Message);
                _finalizeJobService.FinalizeJob(updateJob);
                return new RemoteNodeResult
                {
                    ResultNode = null,
                    Failure = updateJob.Failure,
                    FileSystemPath = updateJob.FileSystemPath,
                    Success = false
                };
            }

            _finalizeJobService.FinalizeJob(updateJob);
            _logger.LogDebug("Update completed for `{Path}`", updateJob.FileSystemPath);

            // Failure is null on this path; NeedsReReconciliation is passed through from the job.
            return new RemoteNodeResult
            {
                ResultNode = updateJob.UpdatedNode,
                Failure = updateJob.Failure,
                FileSystemPath = updateJob.FileSystemPath,
                Success = true,
                NeedsReReconciliation = updateJob.NeedsReReconciliation
            };
        }
        catch (IOException ex) when (NativeExceptions.IsWin32Error(ex.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_SHARING_VIOLATION))
        {
            // Only IOExceptions carrying a sharing violation are caught here; a job created before
            // the exception is not finalized on this path.
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = ex,
                FileSystemPath = request.CurrentPath,
                Success = false
            };
        }
    }
}
