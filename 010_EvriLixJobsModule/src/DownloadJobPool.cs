/*
 * Runs download jobs through a TPL Dataflow pipeline. Posted jobs are batched and prepared
 * together by the file downloader, then downloaded one by one and given a zone identifier. Each
 * job then passes a native cancellation check and reaches the base pool's FinalizeJob. A job whose
 * Failure is set during preparation or download skips the remaining work stages and goes straight
 * to the cancellation check, so it still reaches finalization. The base class feeds the pipeline
 * through StartBlock.
 */
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

// ReSharper disable once CheckNamespace

namespace EvriLix.JobsModule;

internal class DownloadJobPool : JobPool<DownloadJob>
{
    /// <summary>
    /// Entry block of the pipeline; it groups posted jobs into arrays built from the batch size and
    /// aggregate-threshold constants, so that preparation runs per batch rather than per job.
    /// </summary>
    private readonly IPropagatorBlock<DownloadJob, DownloadJob[]> _downloadPipeline = BatchBlockEx.Create<DownloadJob>(JobConstants.JOB_BATCH_MAX_SIZE, JobConstants.JOB_AGGREGATE_THRESHOLD);

    private readonly IFileDownloader _fileDownloader;
    private readonly IZoneIdentifierWriter _zoneIdentifierWriter;
    private readonly IExceptionHandler<DownloadJobPool> _exceptionHandler;
    private readonly ILogger<DownloadJobPool> _logger;
    private readonly IPathHashConverter _pathHashConverter;
    public DownloadJobPool(IJobsWriter jobsWriter, IFileDownloader fileDownloader, IZoneIdentifierWriter zoneIdentifierWriter, IFailureJobPool failureJobPool, IExceptionHandler<DownloadJobPool> exceptionHandler, ILogger<DownloadJobPool> logger, IPathHashConverter pathHashConverter) : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        _fileDownloader = fileDownloader;
        _zoneIdentifierWriter = zoneIdentifierWriter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _pathHashConverter = pathHashConverter;

        DataflowBlockOptionsBuilder dataFlowOptions = new DataflowBlockOptionsBuilder();

        TransformManyBlock<DownloadJob[], DownloadJob> prepareJob = new TransformManyBlock<DownloadJob[], DownloadJob>(PrepareJobForDownload,
            dataFlowOptions.WithCapacity(1).Create());
        TransformBlock<DownloadJob, DownloadJob> writeZoneIdentifier = new TransformBlock<DownloadJob, DownloadJob>(WriteZoneIdentifier,
            dataFlowOptions.WithCapacity(10).WithParallelism(-1).Create());
        TransformBlock<DownloadJob, DownloadJob> download = new TransformBlock<DownloadJob, DownloadJob>(Download,
            dataFlowOptions.WithCapacity(10).WithParallelism(-1).Create());
        TransformBlock<DownloadJob, DownloadJob> nativeCancellationBlock = new TransformBlock<DownloadJob, DownloadJob>(HandleNativeCancellation,
            dataFlowOptions.WithCapacity(-1).WithParallelism(-1).Create());
        ActionBlock<DownloadJob> finalizeJob = new ActionBlock<DownloadJob>(FinalizeJob,
            dataFlowOptions.WithCapacity(-1).WithParallelism(1).Create());

        _downloadPipeline.LinkTo(prepareJob, JobConstants.LINK_OPTIONS);

        // The two predicates are complementary, so each prepared job matches exactly one link; a
        // message that matched no link would stay in the source block and hold up the messages
        // behind it.
        prepareJob.LinkTo(nativeCancellationBlock, JobConstants.LINK_OPTIONS, job => job.Failure != null);
        prepareJob.LinkTo(download, JobConstants.LINK_OPTIONS, job => job.Failure == null);

        download.LinkTo(nativeCancellationBlock, JobConstants.LINK_OPTIONS, job => job.Failure != null);
        download.LinkTo(writeZoneIdentifier, JobConstants.LINK_OPTIONS, job => job.Failure == null);

        // There is no predicate here because WriteZoneIdentifier may set Failure itself, and
        // HandleNativeCancellation passes jobs without a failure through unchanged.
        writeZoneIdentifier.LinkTo(nativeCancellationBlock, JobConstants.LINK_OPTIONS);

        nativeCancellationBlock.LinkTo(finalizeJob, JobConstants.LINK_OPTIONS);

        // Any completion of the finalize block, faulted or not, means the pipeline has stopped, so
        // it is reported as critical; when no exception is present, an InvalidOperationException
        // is created for the report.
        finalizeJob.Completion.ContinueWith(task => exceptionHandler.HandleAsCritical((Exception)task.Exception ?? new InvalidOperationException("No exception received"), "Data Flow pipeline completed"));
    }

    protected override ITargetBlock<DownloadJob> StartBlock => _downloadPipeline;

    private async IAsyncEnumerable<DownloadJob> PrepareJobForDownload(DownloadJob[] downloadJobs)
    {
        _logger.LogDebug("{Name} processing {Count} files", nameof(PrepareJobForDownload), downloadJobs.Length);

        // The linked source is cancelled when any job in the batch is cancelled, so one
        // cancellation stops the shared preparation call for the whole batch; it is disposed after
        // all jobs have been yielded.
        using var combinedToken = CancellationTokenSource.CreateLinkedTokenSource(downloadJobs.Select(j => j.CancellationToken).ToArray());
        foreach (var job in await _fileDownloader.PrepareDownload(downloadJobs, combinedToken.Token))
        {
            yield return job;
        }
    }

    private async Task<DownloadJob> Download(DownloadJob job)
    {
        _logger.LogInformation("{Name} processing {File} `{Path}`", nameof(Download), job.FileId, _pathHashConverter.GetHashedPath(job.Path));
        await _fileDownloader.Download(job, job.CancellationToken);
        return job;
    }

    private async Task<DownloadJob> WriteZoneIdentifier(DownloadJob job)
    {
        try
        {
            _logger.LogDebug("{Name} processing {File} `{Path}`", nameof(WriteZoneIdentifier), job.FileId, job.Path);
            // Passing CancellationToken.None means the job's own token cannot interrupt this write
            // once the download has finished.
            await _zoneIdentifierWriter.WriteZoneIdentifier(job.Path, CancellationToken.None);
        }
        catch (Exception ex)
        {
            // Recording the failure instead of rethrowing keeps the transform block from faulting
            // and sends the job through the cancellation check to unsuccessful finalization.
            job.Failure = ex;
            _exceptionHandler.HandleAsWarning(ex, "Could not write zone identifier.");
        }

        return job;
    }

    private async Task<DownloadJob> HandleNativeCancellation(DownloadJob job)
    {
        if (job.Failure == null) return job;

        // Only this HResult is treated as a user cancellation; the job is cancelled but keeps its
        // Failure, so FinalizeJob still takes the unsuccessful path.
        if (job.Failure.HResult == -2147024498)
        {
            _logger.LogDebug("Download job cancelled by the user - {File} `{Path}`", job.FileId, job.Path);
            await job.Cancel();
        }
        return job;
    }
}
