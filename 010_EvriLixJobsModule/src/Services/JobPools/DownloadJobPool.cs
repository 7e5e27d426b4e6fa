/*
 * Runs download jobs through a TPL Dataflow pipeline built once in the constructor. Jobs posted to
 * StartBlock are grouped into arrays, each array is prepared as a whole, and the prepared jobs are
 * then downloaded and given a zone identifier one by one. Routing between blocks depends only on
 * job.Failure: once a job has a failure, it skips the remaining work and goes straight to the
 * cancellation check. Every job, failed or not, ends in FinalizeJob.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.DataflowBlocks;
using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using static EvriLix.JobsModule.Constants.JobConstants;

namespace EvriLix.JobsModule.Services.JobPools;

internal class DownloadJobPool : JobPool<DownloadJob>
{
    private readonly IFileDownloader _fileDownloader;
    private readonly IZoneIdentifierWriter _zoneIdentifierWriter;
    private readonly IExceptionHandler<DownloadJobPool> _exceptionHandler;
    private readonly ILogger<DownloadJobPool> _logger;
    private readonly IPathHashConverter _pathHashConverter;

    /// <summary>
    /// Receives single jobs and emits them as arrays, which is what lets PrepareJobForDownload work
    /// on a whole batch at once.
    /// </summary>
    private readonly IPropagatorBlock<DownloadJob, DownloadJob[]> _downloadPipeline =
        BatchBlockEx.Create<DownloadJob>(100, JOB_AGGREGATE_THRESHOLD);

    public DownloadJobPool(
        IJobsWriter jobsWriter,
        IFileDownloader fileDownloader,
        IZoneIdentifierWriter zoneIdentifierWriter,
        IFailureJobPool failureJobPool,
        IExceptionHandler<DownloadJobPool> exceptionHandler,
        ILogger<DownloadJobPool> logger,
        IPathHashConverter pathHashConverter) : base(
        failureJobPool,
        pathHashConverter,
        exceptionHandler,
        logger,
        jobsWriter)
    {
        _fileDownloader = fileDownloader;
        _zoneIdentifierWriter = zoneIdentifierWriter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _pathHashConverter = pathHashConverter;

        // Prepare flow block options
        var preProcessingBlockOptions =
            new DataflowBlockOptionsBuilder()
                .WithCapacity(1)
                .Create();

        // With capacity 1 the preprocessing block holds one batch at a time, so further batches
        // wait upstream. Downloads and zone identifier writes each allow ten buffered jobs and no
        // parallelism limit.
        var fileProcessingBlockOptions =
            new DataflowBlockOptionsBuilder()
                .WithCapacity(10)
                .WithParallelism(-1) // unlimited
                .Create();

        var zoneIdentifierOptions =
            new DataflowBlockOptionsBuilder()
                .WithCapacity(10)
                .WithParallelism(-1) // unlimited
                .Create();

        // Unbounded so that it never refuses a job from any of its three sources.
        var handleNativeCancellationBlockOptions =
            new DataflowBlockOptionsBuilder()
                .WithCapacity(-1) // unlimited
                .WithParallelism(-1) // unlimited
                .Create();

        // A parallelism of 1 makes FinalizeJob handle one job at a time, in the order jobs arrive.
        var finalizeBlockOptions =
            new DataflowBlockOptionsBuilder()
                .WithCapacity(-1) // unlimited
                .WithParallelism(1)
                .Create();

        // Prepare flow blocks
        var preProcessingBlock =
            new TransformManyBlock<DownloadJob[], DownloadJob>(PrepareJobForDownload, preProcessingBlockOptions);

        var fileProcessingBlock =
            new TransformBlock<DownloadJob, DownloadJob>(Download, fileProcessingBlockOptions);

        var zoneIdentifierBlock =
            new TransformBlock<DownloadJob, DownloadJob>(WriteZoneIdentifier, zoneIdentifierOptions);

        // Receives failed jobs from preprocessing and from downloading, plus every job from the
        // zone identifier block. The filtered links below come in complementary pairs on Failure,
        // so each job has exactly one target. A job that matched no link would stay in its
        // source's output and stall that block.
        var handleNativeCancellationBlock =
            new TransformBlock<DownloadJob, DownloadJob>(HandleNativeCancellation, handleNativeCancellationBlockOptions);

        var finalizingBlock =
            new ActionBlock<DownloadJob>(FinalizeJob, finalizeBlockOptions);

        // Register block callbacks
        _downloadPipeline.LinkTo(preProcessingBlock, LINK_OPTIONS);

        // If there are failure jobs after preprocessing, we need to handle jobs in error and native cancellation only
        preProcessingBlock.LinkTo(handleNativeCancellationBlock, LINK_OPTIONS,
            job => job.Failure is not null);

        // Otherwise we use regular pipeline.
        preProcessingBlock.LinkTo(fileProcessingBlock, LINK_OPTIONS,
            job => job.Failure is null);

        //If file processing fails, skip zone identification, and handle processing and cancellation
        fileProcessingBlock.LinkTo(handleNativeCancellationBlock, LINK_OPTIONS,
            job => job.Failure is not null);

        //If file processing succeeds, write zone identifier
        fileProcessingBlock.LinkTo(zoneIdentifierBlock, LINK_OPTIONS,
            job => job.Failure is null);

        // Write zone identifier is using same logic as processing file, skipping to native cancellation, and processing.
        zoneIdentifierBlock.LinkTo(handleNativeCancellationBlock, LINK_OPTIONS);

        // CAREFUL from this point on, no other nodes operations are expected to happen on this node
        handleNativeCancellationBlock.LinkTo(finalizingBlock, LINK_OPTIONS);

        // Report pipeline completion
        finalizingBlock.Completion.ContinueWith(task =>
        {
            // Runs whenever the finalizing block completes, whether normally or faulted, and
            // reports that as critical. A completion with no exception gets an
            // InvalidOperationException so that the handler always receives one.
            exceptionHandler.HandleAsCritical(task.Exception ?? new System.InvalidOperationException("No exception received"),
                "Data Flow pipeline completed");
        });
    }

    /// <summary>
    /// Entry point of the pipeline: jobs sent to the pool go into the batching block.
    /// </summary>
    protected override ITargetBlock<DownloadJob> StartBlock => _downloadPipeline;

    private async IAsyncEnumerable<DownloadJob> PrepareJobForDownload(DownloadJob[] downloadJobs)
    {
        _logger.LogDebug("{Name} processing {Count} files", nameof(PrepareJobForDownload), downloadJobs.Length);

        // Link all jobs with the higher-level cancellation token.
        using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(downloadJobs
            .Select(j => j.CancellationToken)
            .ToArray());

        // The linked source trips as soon as any single job's token is cancelled, which cancels
        // preparation for the whole batch. PrepareDownload is awaited in full before the first job
        // is yielded, so the token covers only that call. The source is disposed when enumeration
        // ends.
        foreach (var job in await _fileDownloader.PrepareDownload(downloadJobs, cancellationTokenSource.Token))
        {
            yield return job;
        }
    }

    /// <summary>
    /// Nothing here catches exceptions or sets Failure. The next routing step reads job.Failure
    /// exactly as the downloader left it.
    /// </summary>
    private async Task<DownloadJob> Download(DownloadJob job)
    {
        _logger.LogInformation("{Name} processing {File} `{Path}`",
            nameof(Download), job.FileId, _pathHashConverter.GetHashedPath(job.Path));

        await _fileDownloader.Download(job, job.CancellationToken);

        return job;
    }

    private async Task<DownloadJob> WriteZoneIdentifier(DownloadJob job)
    {
        try
        {
            _logger.LogDebug("{Name} processing {File} `{Path}`", nameof(WriteZoneIdentifier), job.FileId, job.Path);
            await _zoneIdentifierWriter.WriteZoneIdentifier(job.Path, CancellationToken.None);
        }
        catch (Exception e)
        {
            // Recording the exception instead of rethrowing keeps the block from faulting. The job
            // then continues to the cancellation check and finalizing like any other failed job.
            job.Failure = e;
            _exceptionHandler.HandleAsWarning(e, "Could not write zone identifier.");
        }

        return job;
    }

    private async Task<DownloadJob> HandleNativeCancellation(DownloadJob job)
    {
        // Jobs without a failure pass through unchanged.
        if (job.Failure is null)
        {
            return job;
        }

        // Only this exact HResult leads to job.Cancel. Any other failure is returned unchanged and
        // still reaches the finalizing block.
        if (job.Failure.HResult == -2147024498)
        {
            _logger.LogDebug("Download job cancelled by the user - {File} `{Path}`", job.FileId, job.Path);
            await job.Cancel();
        }

        return job;
    }
}
