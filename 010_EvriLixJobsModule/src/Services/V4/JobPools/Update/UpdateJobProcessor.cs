/*
 * Runs one remote update request end to end and maps it to a RemoteNodeResult. It opens the file
 * with retries, prepares the job and uploads through IFileUpdateService while the handle is held.
 * After the handle is released, it passes the sync barriers and updates the placeholder. Upload
 * failures, placeholder failures and successes are finalized before returning. A preparation
 * failure or a sharing violation returns without finalizing.
 */
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.V4.JobPools.Update;

internal class UpdateJobProcessor(
        IFileUpdatePrepareService fileUpdatePrepareService,
        IFileUpdateService fileUpdateService,
        IFinalizeJobService<UpdateJobV4> finalizeJobService,
        IJobPlaceholderUpdaterV4 jobPlaceholderUpdater,
        ISyncRootPathProvider syncRootPathProvider,
        ISyncBarrier syncBarrier,
        IDebugDelayService debugDelayService,
    ILogger<UpdateJobProcessor> logger)
    : IUpdateJobProcessor
{
    public async Task<RemoteNodeResult> ProcessRequest(UpdateNodeRequest request, CancellationToken ct)
    {
        try
        {
        // Declared outside the using block so the job is still reachable after the handle is
        // disposed.
        UpdateJobV4 updateJob;

        using (var handle = await RemoteJobHelpers.OpenHandleWithRetry(
            syncRootPathProvider, request.FileSystemEntry.FileId, logger, ct))
        {
        logger.LogDebug("Preparing update for `{Path}`", request.CurrentPath);

        var result = await fileUpdatePrepareService.PrepareUpdateJob(request, handle, ct);
        // The prepare result holds either a job or an error; the second case carries the error and
        // no job exists yet.
        if (result.IsT1)
        {
            logger.LogDebug("Update preparation failed: {Error}", result.AsT1.Message);
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = result.AsT1,
                FileSystemPath = request.CurrentPath,
                Success = false
            };
        }

        updateJob = result.AsT0;

        logger.LogDebug("Uploading update for `{Path}`", request.CurrentPath);

        // Update reports problems through Failure or cancellation on the job instead of throwing,
        // so both are checked next.
        await fileUpdateService.Update(updateJob, handle);

        // A cancelled job with no Failure returns Success false with a null Failure.
        if (updateJob.Failure is not null || updateJob.IsCancelled)
        {
            logger.LogDebug("Update upload failed or cancelled: {Error}", updateJob.Failure?.Message ?? "cancelled");
            finalizeJobService.FinalizeJob(updateJob);
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = updateJob.Failure,
                FileSystemPath = updateJob.FileSystemPath,
                Success = false
            };
        }
        } // handle disposed here — CFAPI operations can proceed

        // The barrier runs before the debug delay; both come after the handle is closed and before
        // the placeholder is touched.
        await syncBarrier.CheckAsync(SyncBarrierPoint.BeforeFixPlaceholder).ConfigureAwait(false);
        await debugDelayService.DelayAsync(DebugDelayPoint.BeforeFixPlaceholder).ConfigureAwait(false);

        logger.LogDebug("Updating placeholder after update");

        await jobPlaceholderUpdater.UpdatePlaceholder(updateJob).ConfigureAwait(false);

        await syncBarrier.CheckAsync(SyncBarrierPoint.BeforeAckUpdateMetadata).ConfigureAwait(false);

        // UpdatePlaceholder signals problems by setting Failure on the job, so a failed
        // placeholder update is detected here.
        if (updateJob.Failure is not null)
        {
            logger.LogDebug("Placeholder update failed: {Error}", updateJob.Failure.Message);
            finalizeJobService.FinalizeJob(updateJob);
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = updateJob.Failure,
                FileSystemPath = updateJob.FileSystemPath,
                Success = false
            };
        }

        finalizeJobService.FinalizeJob(updateJob);

        logger.LogDebug("Update completed for `{Path}`", updateJob.FileSystemPath);

        // Failure was checked just above, so it is null here; NeedsReReconciliation is passed
        // through from the job.
        return new RemoteNodeResult
        {
            ResultNode = updateJob.UpdatedNode,
            Failure = updateJob.Failure,
            FileSystemPath = updateJob.FileSystemPath,
            Success = true,
            NeedsReReconciliation = updateJob.NeedsReReconciliation
        };
        }
        catch (System.IO.IOException ex) when (ex.HResult.IsWin32Error(Windows.Win32.Foundation.WIN32_ERROR.ERROR_SHARING_VIOLATION))
        {
            // A sharing violation thrown anywhere in the try ends up here, possibly before any job
            // exists, so the request path is used and nothing is finalized.
            return new RemoteNodeResult
            {
                ResultNode = null,
                Failure = new System.Exception("Update failed because the file was modified by another program.", ex),
                FileSystemPath = request.CurrentPath,
                Success = false
            };
        }
    }
}
