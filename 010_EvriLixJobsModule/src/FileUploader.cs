/*
 * Drives the cloud side of uploads in three steps. PrepareUploads requests upload operations for
 * each file and its thumbnail and stores the returned ids and parts on the jobs. Upload sends one
 * chunk and keeps its ETag. CompleteUploads finalizes a batch and records the resulting object
 * ids. Errors are not rethrown: they are logged as warnings and stored in each affected job's
 * Failure. Upload outcomes also feed the connection score manager.
 */
using System.Net;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.JobsModule;

internal class FileUploader : IFileUploader
{
    /// <summary>
    /// Jobs needing more parts than this are failed before any request; at 10 MiB per part this
    /// caps files near 10,000 MiB.
    /// </summary>
    private const int MAX_NUMBER_OF_PARTS = 1000;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IConnectionScoreManager _scoreManager;
    private readonly IExceptionHandler<FileUploader> _exceptionHandler;

    public async Task CompleteUploads(UploadJob[] jobs, CancellationToken cancellationToken)
    {
        if (jobs.Length == 0) return;

        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var completeUploadRequests = jobs.Select(j =>
                new UploadToComplete
                {
                    FileChunks = j.ChunksToUpload,
                    LockerId = j.LockerId,
                    UploadId = j.UploadId
                }).ToArray();
            var completedUploads =
                await _cloudStorageService.CompleteUpload(completeUploadRequests, cancellationToken);

            foreach (var job in jobs)
            {
                // Matches each job to the result whose UploadId is a prefix of the job's UploadId;
                // Single throws on zero or several matches, and the general catch then fails the
                // whole batch.
                var completedUpload =
                    completedUploads.Single(c => job.UploadId.StartsWith(c.UploadId));
                job.UploadedObjectId = completedUpload.UploadedObjectId;
                job.SignalUploadComplete();
            }
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.PaymentRequired)
        {
            foreach (var job in jobs)
            {
                job.Failure = new QuotaExceededExceptionV3();
            }
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e);
            foreach (var job in jobs)
            {
                job.Failure = e;
            }
        }
    }

    public FileUploader(
        ICloudStorageService cloudStorageService,
        IConnectionScoreManager scoreManager,
        IExceptionHandler<FileUploader> exceptionHandler)
    {
        _cloudStorageService = cloudStorageService;
        _scoreManager = scoreManager;
        _exceptionHandler = exceptionHandler;
    }

    public async Task PrepareUploads(UploadJob[] jobs, CancellationToken cancellationToken)
    {
        if (jobs.Length == 0) return;

        // Oversized jobs get their Failure set here and contribute no entry to the returned
        // counts.
        var partCounts = GetPartCountsAndUpdateInvalidJobs(jobs);
        if (partCounts.Length == 0) return;

        var successJobs = jobs.Where(j => j.Failure == null).ToArray();
        try
        {
            // Requests file operations first, then one single-part operation per job for its
            // thumbnail; e.g. jobs of 25 MB and 5 MB give [3, 1, 1, 1].
            var parts = partCounts.Concat(Enumerable.Repeat(1, successJobs.Length)).ToArray();
            var uploadUrls = await _cloudStorageService.CreateUploadOperations(parts, cancellationToken);
            var uploads = successJobs.Zip(uploadUrls.Take(successJobs.Length)).ToArray();
            foreach (var (index, (job, upload)) in uploads.Index())
            {
                job.UploadId = upload.UploadId;
                job.SetChunksWithNotify(upload.FileParts);
                // Thumbnail results start right after the file results, so job i's thumbnail is at
                // uploads.Length + i.
                var thumbnailUpload = uploadUrls[uploads.Length + index];
                job.ThumbnailUploadData.Chunk = thumbnailUpload.FileParts[0];
                job.ThumbnailUploadData.UploadId = thumbnailUpload.UploadId;
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex);
            foreach (var job in successJobs)
            {
                job.Failure = ex;
            }
        }
    }

    private static int[] GetPartCountsAndUpdateInvalidJobs(UploadJob[] jobs)
    {
        var result = new List<int>();

        foreach (var job in jobs)
        {
            var partCount = GetJobPartsCount(job);
            if (partCount > MAX_NUMBER_OF_PARTS)
            {
                job.Failure = new ExceededChunkLimitException();
                continue;
            }

            result.Add(partCount);
        }

        return result.ToArray();
    }

    private static int GetJobPartsCount(UploadJob job)
    {
        // Divides by 10 MiB and rounds up, with a minimum of one part; a 0-byte file gives 1 and
        // 25 MiB gives 3.
        return Math.Max(1, (int)Math.Ceiling((double)job.Size / (1024 * 1024 * 10)));
    }

    public async Task<(UploadJob, FileChunk)> Upload(UploadJob job, FileChunk chunk, CancellationToken cancellationToken)
    {
        try
        {
            // Checks the job's own token, not the cancellation parameter, before sending.
            job.CancellationToken.ThrowIfCancellationRequested();
            var etag = await _cloudStorageService.UploadPart(
                chunk,
                chunk.UploadedBytes.AsObserver(),
                cancellationToken);

            if (string.IsNullOrWhiteSpace(etag))
            {
                throw new MissingETagException(chunk.PartNumber);
            }

            chunk.ETag = etag;
            // Clears the encrypted data once the part is accepted, so the chunk no longer holds
            // its payload.
            chunk.EncryptedBuffer = [];

            _scoreManager.UploadSucceeded();

            return (job, chunk);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex);
            job.Failure = ex;
            // Only HTTP errors without a status code, meaning no response arrived, lower the
            // connection score; errors with a status code do not.
            if (ex is HttpRequestException httpEx && httpEx.StatusCode.HasValue == false)
            {
                _scoreManager.UploadFailed();
            }

            // Failures return normally with job.Failure set, so callers must check it instead of
            // catching.
            return (job, chunk);
        }
    }
}
