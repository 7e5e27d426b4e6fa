/*
 * Upload jobs run through a TPL Dataflow pipeline that is built and linked once in the
 * constructor. Jobs are batched and prepared. Non-file jobs go straight to the file-tree update.
 * File jobs are read chunk by chunk, each chunk is uploaded, and the chunks are joined back into a
 * job that then passes checksum comparison, thumbnail upload and upload completion before the file
 * tree and placeholder are updated. Successful jobs then have their former remote objects deleted,
 * and jobs failing at completion or file-tree update go to orphan deletion. Every route ends in
 * one sink that finalizes the job, and a job's Failure decides its route at each stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.JobPools;

/// <summary>
/// Each private method is the delegate of one pipeline stage, and only the constructor wires the
/// stages together.
/// </summary>
internal class UploadJobPool : JobPool<UploadJob>
{
    private readonly IFileReader _fileReader;
    private readonly IFileUploader _fileUploader;
    private readonly IExceptionHandler<UploadJobPool> _exceptionHandler;
    private readonly IJobsPersistorToFileTree _jobsPersistorToFileTree;
    private readonly ILogger<UploadJobPool> _logger;
    private readonly IUploadBatchPreparer _uploadBatchPreparer;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IJobChecksumComparer _jobChecksumComparer;
    private readonly IJobPlaceholderUpdater _placeholderUpdater;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IThumbnailUploadService _thumbnailUploadService;
    private readonly IFileTreeManager _fileTreeManager;
    /// <summary>
    /// Entry block that groups incoming jobs into arrays, shaped by JOB_BATCH_MAX_SIZE and
    /// JOB_AGGREGATE_THRESHOLD, for PrepareBatchOfUploadJobs.
    /// </summary>
    private readonly IPropagatorBlock<UploadJob, UploadJob[]> _uploadPipeline = BatchBlockEx.Create<UploadJob>(
        JobConstants.JOB_BATCH_MAX_SIZE, JobConstants.JOB_AGGREGATE_THRESHOLD);
    /// <summary>
    /// This is a field because EncryptFile pushes chunk pairs into it with SendAsync and no block
    /// links to it. It passes each pair through unchanged, so its links can pick an upload block by
    /// connection bucket.
    /// </summary>
    private readonly TransformBlock<(UploadJob job, FileChunk chunk), (UploadJob job, FileChunk chunk)> _uploadChunkBlock;

    /// <summary>
    /// Jobs given to the pool enter here, so every job is batched first.
    /// </summary>
    protected override ITargetBlock<UploadJob> StartBlock => _uploadPipeline;

    public UploadJobPool(
        IFileReader fileReader,
        IJobsWriter jobsWriter,
        IFileUploader fileUploader,
        IExceptionHandler<UploadJobPool> exceptionHandler,
        IJobsPersistorToFileTree jobsPersistorToFileTree,
        IFailureJobPool failureJobPool,
        ILogger<UploadJobPool> logger,
        IUploadBatchPreparer uploadBatchPreparer,
        ICloudStorageService cloudStorageService,
        IJobChecksumComparer jobChecksumComparer,
        IJobPlaceholderUpdater placeholderUpdater,
        IPathHashConverter pathHashConverter,
        IThumbnailUploadService thumbnailUploadService,
        IConnectionScoreManager scoreManager,
        IFileTreeManager fileTreeManager)
        : base(failureJobPool, pathHashConverter, exceptionHandler, logger, jobsWriter)
    {
        // One builder configures every block, and each chain sets capacity and, where given,
        // parallelism before Create.
        var builder = new DataflowBlockOptionsBuilder();

        // Arrange dependencies
        _fileReader = fileReader;
        _fileUploader = fileUploader;
        _exceptionHandler = exceptionHandler;
        _jobsPersistorToFileTree = jobsPersistorToFileTree;
        _logger = logger;
        _uploadBatchPreparer = uploadBatchPreparer;
        _cloudStorageService = cloudStorageService;
        _jobChecksumComparer = jobChecksumComparer;
        _placeholderUpdater = placeholderUpdater;
        _pathHashConverter = pathHashConverter;
        _thumbnailUploadService = thumbnailUploadService;
        _fileTreeManager = fileTreeManager;

        // Create special blocks
        var failureSink = new ActionBlock<UploadJob>(FinalizeJob, builder.WithCapacity(-1).WithParallelism(1).Create());
        // The failureSink above is the terminal block: it has unbounded capacity, so it never
        // refuses a job for lack of room, and it runs FinalizeJob one job at a time. Its
        // completion is reported as critical by the continuation at the end of the constructor,
        // with an InvalidOperationException when the task carries none. This block takes whole
        // batches and re-emits their jobs singly, so the predicates route each job on its own.
        var prepareBatchBlock = new TransformManyBlock<UploadJob[], UploadJob>(PrepareBatchOfUploadJobs, builder.WithCapacity(1).Create());
        // Capacity 1 holds at most one job here, so further file jobs wait upstream while one file
        // is being read. The block has no outgoing link because EncryptFile sends chunks itself.
        var encryptionBlock = new ActionBlock<UploadJob>(EncryptFile, builder.WithCapacity(1).Create());
        // Capacity 1 makes EncryptFile's SendAsync wait until each chunk is handed on, so reading
        // runs only as fast as the upload blocks accept chunks.
        _uploadChunkBlock = new(x => x, builder.WithCapacity(1).WithParallelism(DataflowBlockOptions.Unbounded).Create());

        // Create multiple upload blocks to parallelize chunk uploads
        var uploadChunkBlocks = new[]
        {
            new TransformBlock<(UploadJob job, FileChunk chunk), (UploadJob job, FileChunk chunk)>(
                UploadChunk,
                builder.WithCapacity(1)
                    .WithParallelism(DataflowBlockOptions.Unbounded)
                    .Create()),
            new TransformBlock<(UploadJob job, FileChunk chunk), (UploadJob job, FileChunk chunk)>(
                UploadChunk,
                builder.WithCapacity(2)
                    .WithParallelism(DataflowBlockOptions.Unbounded)
                    .Create()),
            new TransformBlock<(UploadJob job, FileChunk chunk), (UploadJob job, FileChunk chunk)>(
                UploadChunk,
                builder.WithCapacity(4)
                    .WithParallelism(DataflowBlockOptions.Unbounded)
                    .Create()),
            new TransformBlock<(UploadJob job, FileChunk chunk), (UploadJob job, FileChunk chunk)>(
                UploadChunk,
                builder.WithCapacity(8)
                    .WithParallelism(DataflowBlockOptions.Unbounded)
                    .Create()),
        };
        // Collects the (job, chunk) results from all four upload blocks and emits UploadJob
        // values, which the links below route by Failure.
        var joinChunksBlock = ChunksJoinBlock.CreateJoinChunksBlock(maxCapacity: 5);

        // Create following blocks
        var checksumComparisonBlock = new TransformBlock<UploadJob, UploadJob>(
            CompareChecksum,
            builder
                .WithCapacity(uploadChunkBlocks.Length + 1)
                .WithParallelism(DataflowBlockOptions.Unbounded)
                .Create());
        // The checksum block above holds up to five jobs, one more than the number of upload
        // blocks. Thumbnail upload and completion hold ten each, and completion runs at most ten
        // jobs at once.
        var thumbnailUploadBlock = new TransformBlock<UploadJob, UploadJob>(
            UploadThumbnail,
            builder
                .WithCapacity(10)
                .WithParallelism(DataflowBlockOptions.Unbounded)
                .Create());
        var completeUploadBlock = new TransformBlock<UploadJob, UploadJob>(
            CompleteUpload,
            builder.WithCapacity(10).WithParallelism(10).Create());
        var updateFileTreeBlock = new TransformManyBlock<UploadJob[], UploadJob>(
            UpdateFileTree,
            builder.WithCapacity(1).WithParallelism(1).Create());
        // Built with updateFileTreeBlock as its target and capacity 50, it turns single jobs into
        // the arrays UpdateFileTree takes. This lets many jobs be persisted in one call.
        var notifyPathProviderBlock = BatchBlockEx.Create<UploadJob>(updateFileTreeBlock, capacity: 50);
        // Placeholder updates have neither a capacity bound nor a parallelism bound.
        var updateCFile = new TransformBlock<UploadJob, UploadJob>(
            UpdateCloudFilterFile,
            builder.WithCapacity(DataflowBlockOptions.Unbounded)
                .WithParallelism(DataflowBlockOptions.Unbounded)
                .Create());

        // Create final blocks
        var failureFormerFile = BatchBlockEx.Create<UploadJob>(capacity: 200, JobConstants.JOB_AGGREGATE_THRESHOLD);
        // Both deletion tails, failureFormerFile above and removeOrphanBlock below, batch jobs
        // again with capacity 200, so deletions for many jobs go out together. Each delete block
        // handles one batch at a time.
        var deleteFormerFile = new TransformManyBlock<UploadJob[], UploadJob>(
            DeleteFormerFile,
            builder.WithCapacity(1).WithParallelism(1).Create());
        var removeOrphanBlock = BatchBlockEx.Create<UploadJob>(capacity: 200, JobConstants.JOB_AGGREGATE_THRESHOLD);
        var deleteOrphanBlock = new TransformManyBlock<UploadJob[], UploadJob>(
            DeleteOrphanFiles,
            builder.WithCapacity(1).WithParallelism(1).Create());

        // Link blocks together in strict order:
        _uploadPipeline
            .LinkTo(prepareBatchBlock, JobConstants.LINK_OPTIONS);
        // Non-file jobs have nothing to upload and go straight to the file-tree batch.
        prepareBatchBlock
            .LinkTo(
                notifyPathProviderBlock,
                JobConstants.LINK_OPTIONS,
                job => !job.IsFile);
        prepareBatchBlock
            .LinkTo(
                failureSink,
                JobConstants.LINK_OPTIONS,
                job => job.IsFile && job.Failure != null);
        // A file job that batch preparation marked as failed is finalized without being read.
        prepareBatchBlock
            .LinkTo(
                encryptionBlock,
                JobConstants.LINK_OPTIONS,
                job => job.IsFile && job.Failure == null);
        // Links are tried in order and a link whose predicate is false is skipped. With
        // CurrentBucket b, only the first b+1 upload blocks may take chunks. Their capacities 1,
        // 2, 4 and 8 allow up to 1, 3, 7 or 15 chunks in flight for buckets 0 to 3. A negative
        // bucket lets no block take a chunk.
        _uploadChunkBlock
            .LinkTo(
                uploadChunkBlocks[0],
                JobConstants.LINK_OPTIONS,
                _ => scoreManager.CurrentBucket >= 0);
        _uploadChunkBlock
            .LinkTo(
                uploadChunkBlocks[1],
                JobConstants.LINK_OPTIONS,
                _ => scoreManager.CurrentBucket >= 1);
        _uploadChunkBlock
            .LinkTo(
                uploadChunkBlocks[2],
                JobConstants.LINK_OPTIONS,
                _ => scoreManager.CurrentBucket >= 2);
        _uploadChunkBlock
            .LinkTo(
                uploadChunkBlocks[3],
                JobConstants.LINK_OPTIONS,
                _ => scoreManager.CurrentBucket >= 3);
        // All four upload blocks feed one join block, so chunks of one job may arrive from
        // different blocks.
        foreach (var block in uploadChunkBlocks)
        {
            block.LinkTo(joinChunksBlock, JobConstants.LINK_OPTIONS);
        }
        // From here each stage sends jobs without Failure onward and jobs with Failure to the
        // sink, except where noted below.
        joinChunksBlock
            .LinkTo(
                checksumComparisonBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        joinChunksBlock
            .LinkTo(
                failureSink,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        checksumComparisonBlock
            .LinkTo(
                thumbnailUploadBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        checksumComparisonBlock
            .LinkTo(
                failureSink,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        thumbnailUploadBlock
            .LinkTo(
                completeUploadBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        thumbnailUploadBlock
            .LinkTo(
                failureSink,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        completeUploadBlock
            .LinkTo(
                notifyPathProviderBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        // A job that fails at completion goes to orphan deletion, so its uploaded objects can be
        // removed if the file tree does not hold the file.
        completeUploadBlock
            .LinkTo(
                removeOrphanBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        updateFileTreeBlock
            .LinkTo(
                updateCFile,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        // File-tree failures, including jobs cancelled before persisting, also go to orphan
        // deletion.
        updateFileTreeBlock
            .LinkTo(
                removeOrphanBlock,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        // Only a job whose placeholder update left Failure unset goes on to deletion of its former
        // objects.
        updateCFile
            .LinkTo(
                failureFormerFile,
                JobConstants.LINK_OPTIONS,
                job => job.Failure == null);
        updateCFile
            .LinkTo(
                failureSink,
                JobConstants.LINK_OPTIONS,
                job => job.Failure != null);
        // Both deletion tails pass every job they received on to the sink, whatever the outcome of
        // the deletion.
        failureFormerFile.LinkTo(deleteFormerFile, JobConstants.LINK_OPTIONS);
        deleteFormerFile.LinkTo(failureSink, JobConstants.LINK_OPTIONS);
        removeOrphanBlock.LinkTo(deleteOrphanBlock, JobConstants.LINK_OPTIONS);
        deleteOrphanBlock.LinkTo(failureSink, JobConstants.LINK_OPTIONS);

        // Protect from big exceptions
        _ = failureSink.Completion.ContinueWith(
            task => _exceptionHandler.HandleAsCritical
            (
                (Exception)task.Exception ?? new InvalidOperationException("No exception received"),
                message: "Data Flow pipeline completed"
            ));
    }

    /// <summary>
    /// Prepares the whole batch in one call and returns the same array. The links that follow read
    /// IsFile and Failure on each job, so whatever the preparer decides must show there.
    /// </summary>
    private async Task<IEnumerable<UploadJob>> PrepareBatchOfUploadJobs(UploadJob[] jobs)
    {
        _logger.LogDebug(
            "{method} processing {n} jobs",
            nameof(PrepareBatchOfUploadJobs),
            jobs.Length);
        await _uploadBatchPreparer.ProcessBatchOfUploadJobs(jobs);
        return jobs;
    }

    /// <summary>
    /// Returns the same job, and the routing after this block reads its Failure to decide the next
    /// step.
    /// </summary>
    private async Task<UploadJob> CompareChecksum(UploadJob uploadJob)
    {
        _logger.LogDebug(
            "{method} processing {file}, `{path}`",
            nameof(CompareChecksum),
            uploadJob.FileId,
            uploadJob.Path);
        await _jobChecksumComparer.CompareLocalChecksumToRemote(uploadJob);
        return uploadJob;
    }

    /// <summary>
    /// Reads the file through the reader and sends one (job, chunk) pair per chunk to
    /// _uploadChunkBlock. If reading fails, the job is marked failed and the chunks not yet sent
    /// are still sent, carrying the failed job.
    /// </summary>
    private async Task EncryptFile(UploadJob uploadJob)
    {
        _logger.LogDebug(
            "{method} processing {file}, `{path}`",
            nameof(EncryptFile),
            uploadJob.FileId,
            uploadJob.Path);
        var failed = false;
        var index = 0;
        try
        {
            // A job cancelled before reading throws here and is handled like a read failure, with
            // index still 0.
            uploadJob.CancellationToken.ThrowIfCancellationRequested();
            await foreach (var (fileChunk, job) in _fileReader.ReadFileForUpload(uploadJob,
                                 uploadJob.CancellationToken))
            {
                await _uploadChunkBlock.SendAsync((job, fileChunk));
                // Later pairs and the failure path use the job instance the reader yielded, not
                // the one passed in.
                uploadJob = job;
                index++;
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex);
            uploadJob.Failure = ex;
            failed = true;
        }

        if (!failed)
        {
            return;
        }

        // index counts the pairs already sent, and sending resumes from that position. For
        // example, with five chunks and a failure after two were sent, index is 2 and
        // ChunksToUpload[2] to [4] are sent.
        for (var i = index; i < uploadJob.ChunksToUpload.Length; i++)
        {
            await _uploadChunkBlock.SendAsync((uploadJob, uploadJob.ChunksToUpload[i]));
        }
    }

    /// <summary>
    /// The uploader's returned pair goes to the join block, and the upload uses the job's own
    /// cancellation token.
    /// </summary>
    private async Task<(UploadJob job, FileChunk chunk)> UploadChunk((UploadJob job, FileChunk chunk) chunkToUpload)
    {
        _logger.LogDebug(
            "{method} processing {file}, `{path}` chunk #{num}",
            nameof(UploadChunk),
            chunkToUpload.job.FileId,
            chunkToUpload.job.Path,
            chunkToUpload.chunk.PartNumber);
        return await _fileUploader.Upload(
            chunkToUpload.job,
            chunkToUpload.chunk,
            chunkToUpload.job.CancellationToken);
    }

    private async Task<UploadJob> UploadThumbnail(UploadJob uploadJob)
    {
        _logger.LogDebug(
            "{method} processing {file}, `{path}`",
            nameof(UploadThumbnail),
            uploadJob.FileId,
            uploadJob.Path);
        await _thumbnailUploadService.UploadThumbnail(uploadJob, uploadJob.CancellationToken);
        return uploadJob;
    }

    /// <summary>
    /// Completes the upload for a single-job array. Unlike the other stages, it logs at Information
    /// level with the hashed path.
    /// </summary>
    private async Task<UploadJob> CompleteUpload(UploadJob uploadJob)
    {
        _logger.LogInformation(
            "{method} processing {file}, `{path}`",
            nameof(CompleteUpload),
            uploadJob.FileId,
            _pathHashConverter.GetHashedPath(uploadJob.Path));
        await _fileUploader.CompleteUploads(
            new[] { uploadJob },
            uploadJob.CancellationToken);
        return uploadJob;
    }

    private async IAsyncEnumerable<UploadJob> UpdateFileTree(UploadJob[] jobs)
    {
        _logger.LogDebug(
            "{method} processing [{file}]",
            nameof(UpdateFileTree),
            string.Join(", ", jobs.Select(x => $"id: {x.FileId}, path: `{x.Path}`")));
        // Cancelled jobs are marked with an OperationCanceledException and yielded first, so they
        // reach orphan deletion. The remaining jobs are persisted in one call and then yielded.
        var (activeJobs, cancelledJobs) = jobs.Split(x => !x.CancellationToken.IsCancellationRequested);
        foreach (var job in cancelledJobs)
        {
            job.Failure = new OperationCanceledException();
            yield return job;
        }

        await _jobsPersistorToFileTree.PersistJobs(activeJobs.ToArray());
        foreach (var job in activeJobs)
        {
            yield return job;
        }
    }

    /// <summary>
    /// Runs synchronously and returns the same job. The link after this block routes it by Failure.
    /// </summary>
    private UploadJob UpdateCloudFilterFile(UploadJob uploadJob)
    {
        _placeholderUpdater.UpdatePlaceholder(uploadJob);
        return uploadJob;
    }

    /// <summary>
    /// Deletes remote objects of jobs whose FileId is missing from the freshly loaded file tree.
    /// For example, in a batch of three, one job still in the tree is skipped, one with only
    /// UploadedObjectId gives one id, and one with both ids gives two, so three ids are deleted.
    /// </summary>
    private async Task<IEnumerable<UploadJob>> DeleteOrphanFiles(UploadJob[] jobs)
    {
        _logger.LogDebug(
            "{method} processing [{file}]",
            nameof(DeleteOrphanFiles),
            string.Join(", ", jobs.Select(x => $"{{id: {x.FileId}, path: `{x.Path}`}}")));
        try
        {
            await _fileTreeManager.LoadTree();
            // Missing ids become Guid.Empty and are dropped by the later filter, so each job gives
            // zero, one or two ids.
            var objectIdsToDelete = jobs
                .Where(j => !_fileTreeManager.FileTreeNodes.ContainsKey(j.FileId))
                .Where(j => j.ThumbnailUploadData.ObjectId != null || j.UploadedObjectId != null)
                .SelectMany(j => new[] { j.UploadedObjectId ?? Guid.Empty, j.ThumbnailUploadData.ObjectId ?? Guid.Empty })
                .Where(g => g != Guid.Empty)
                .ToArray();
            if (objectIdsToDelete.Length == 0)
            {
                return jobs;
            }
            var formattedObjectIds = string.Join(", ", objectIdsToDelete);
            _logger.LogInformation("Deleting object ids: ({FormattedObjectIds})", formattedObjectIds);

            // Batch 200 delete requests together to avoid HTTP overheads
            var deleteTasks = objectIdsToDelete.Chunk(JobConstants.MAX_DELETE_BATCH_SIZE).Select(b => _cloudStorageService.DeleteFiles(b));

            // All chunked delete calls run concurrently. Any failure is only logged as a warning,
            // and the jobs are still returned.
            await Task.WhenAll(deleteTasks);
        }
        catch (Exception ex)
        {
            // Case where orphan files remain on object storage: we only catch the exception here so that it doesn't
            // affect the rest of the upload flow
            _exceptionHandler.HandleAsWarning(ex, message: "Failed to delete orphan files from CloudStorage.");
        }
        return jobs; // Continue with the provided jobs
    }

    private async Task<IEnumerable<UploadJob>> DeleteFormerFile(UploadJob[] jobs)
    {
        _logger.LogDebug(
            "{method} processing [{file}]",
            nameof(DeleteFormerFile),
            string.Join(", ", jobs.Select(x => $"id: {x.FileId}, path: `{x.Path}`")));

        try
        {
            // A thumbnail's former id is considered only when the job itself has a FormerObjectId.
            var objectIdsToDelete = jobs
                .Where(job => job.FormerObjectId is not null)
                .SelectMany(job => new[] { (Guid)job.FormerObjectId!, job.ThumbnailUploadData.FormerObjectId ?? Guid.Empty })
                .Where(g => g != Guid.Empty)
                .ToArray();

            if (objectIdsToDelete.Length == 0)
            {
                return jobs;
            }

            var formattedObjectIds = string.Join(", ", objectIdsToDelete);
            _logger.LogInformation("Deleting object ids: ({FormattedObjectIds})", formattedObjectIds);

            // All former ids go out in a single call, unlike the chunked orphan deletion.
            await _cloudStorageService.DeleteFiles(objectIdsToDelete);
        }
        catch (Exception exception)
        {
            // A failure here is logged at error level, but every job still continues to the sink.
            _exceptionHandler.HandleAsError(exception, message: "Failed to delete former files");
        }

        return jobs;
    }
}
