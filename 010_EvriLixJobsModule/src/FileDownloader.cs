/*
 * Serves cloud file data requests by streaming encrypted objects from cloud storage, decrypting
 * them and passing the plaintext back through the fetch-data replier. PrepareDownload must run
 * first: it resolves each job's tree file, fetches download URLs per object id and fails jobs it
 * cannot serve. Download then relies on the TreeFile and DownloadUrl set there. It skips the bytes
 * before the requested offset and delivers the requested range in chunks of at most 16 KB,
 * reporting progress to both the replier and the job.
 */
using System.Buffers;
using System.Collections.Immutable;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileDownloader : IFileDownloader {
    private const int BUFFER_SIZE = 16 * 1024; // 16KB buffer size for IO operations

    private readonly IExceptionHandler<FileDownloader> _exceptionHandler;
    private readonly ILogger<FileDownloader> _logger;
    private readonly IFileTreeManager _treeManager;
    private readonly IFetchDataCallbackReplier _dataReplier;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IAppSettingsRepository _applicationSettings;
    private readonly DefaultHttpClient _httpClient;

    /// <summary>
    /// Pool for arrays of at most BUFFER_SIZE bytes. Buffers are returned cleared, which zeroes
    /// decrypted bytes before they are reused.
    /// </summary>
    private readonly ArrayPool<byte> _bufferPool = ArrayPool<byte>.Create(BUFFER_SIZE, 10);

    public FileDownloader(IExceptionHandler<FileDownloader> exceptionHandler,
        ILogger<FileDownloader> logger,
        IFileTreeManager treeManager,
        IFetchDataCallbackReplier dataReplier,
        ICloudStorageService cloudStorageService,
        IAppSettingsRepository applicationSettings,
        DefaultHttpClient httpClient) {
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _treeManager = treeManager;
        _dataReplier = dataReplier;
        _cloudStorageService = cloudStorageService;
        _applicationSettings = applicationSettings;
        _httpClient = httpClient;
    }

    public async Task Download(DownloadJob job, CancellationToken token) {
        try {
            _logger.LogDebug("Starting download for `{JobPath}`", job.Path);

            var file = job.TreeFile!;

            // The layers run download, then decryption, then buffering. Through await using they
            // are disposed in reverse order when the method exits.
            await using var downloadStream = await _httpClient.GetStreamAsync(job.DownloadUrl!, token);
            await using var cryptoStream = OpenSslAesStream.GetDecryptor(
                downloadStream, CryptoStreamMode.Read, file.Key, file.IV, file.Tag);
            await using var stream = new BufferedStream(cryptoStream, BUFFER_SIZE);

            // resetting the offset is prerequisite for downloading the file
            await ResetOffsetIfNeeded(job, stream, token);
            await DownloadFile(job, stream, token);

            _logger.LogDebug("Data callback finished for `{JobPath}`", job.Path);
        } catch (Exception tryException) {
            // Any failure, cancellation included, marks the job failed and answers the request
            // with a status derived from the exception.
            job.Failure = tryException;
            _exceptionHandler.HandleAsWarning(tryException, $"Data callback handler failed");

            _dataReplier.SendFailureResultForFetchData(
                CloudFilterHelper.StatusFrom(tryException), job.CallbackInfo,
                job.RequiredLength, job.RequiredFileOffset);
        }
    }

    /// <summary>
    /// Reaches RequiredFileOffset by reading and discarding that many decrypted bytes in chunks of
    /// up to BUFFER_SIZE. An offset of 40000 reads 16384, 16384 and then 7232 bytes.
    /// </summary>
    private async Task ResetOffsetIfNeeded(DownloadJob job, Stream stream, CancellationToken token) {
        if (job.RequiredFileOffset == 0)
            return;

        long readBytes = 0;
        var remainingOffset = job.RequiredFileOffset;
        var discardBuffer = _bufferPool.Rent(BUFFER_SIZE);
        try {
            while (remainingOffset > 0) {
                var readCount = (int)Math.Min(remainingOffset, BUFFER_SIZE);
                await stream.ReadExactlyAsync(discardBuffer, 0, readCount, token);
                readBytes += readCount;

                // Replier progress is measured against the end of the requested range, offset plus
                // length, not against the file size.
                _dataReplier.FetchDataReportProgress(readBytes,
                    job.RequiredFileOffset + job.RequiredLength, job.CallbackInfo);
                job.DownloadProgress.OnNext(CalculateProgress(readBytes, job.Size));
                remainingOffset -= readCount;
            }
        } finally { _bufferPool.Return(discardBuffer, true); }
    }

    /// <summary>
    /// Reads exactly RequiredLength bytes and hands each chunk to FetchData at its absolute file
    /// offset. For a length of 40960 the chunks are 16384, 16384 and 8192; the update at the end of
    /// the loop shrinks the last chunk.
    /// </summary>
    private async Task DownloadFile(DownloadJob job, Stream stream, CancellationToken token) {
        long writtenBytes = 0;
        var remainingBytes = job.RequiredLength;
        var size = (int)Math.Min(BUFFER_SIZE, remainingBytes);
        var buffer = _bufferPool.Rent(size);
        try {
            while (remainingBytes > 0) {
                // ReadExactlyAsync throws if the stream ends early, which sends the job into the
                // failure path of Download.
                await stream.ReadExactlyAsync(buffer, 0, size, token);
                remainingBytes -= size;

                _dataReplier.FetchData(buffer, size,
                    job.RequiredFileOffset + writtenBytes,
                    job.CallbackInfo);

                writtenBytes += size;
                // The replier report is skipped after the final chunk, while DownloadProgress
                // still receives that chunk.
                if (remainingBytes > 0) {
                    _dataReplier.FetchDataReportProgress(
                        job.RequiredFileOffset + writtenBytes,
                        job.RequiredFileOffset + job.RequiredLength,
                        job.CallbackInfo);
                }

                job.DownloadProgress.OnNext(
                    CalculateProgress(job.RequiredFileOffset + writtenBytes, job.Size));

                size = (int)Math.Min(BUFFER_SIZE, remainingBytes);
            }
        } finally { _bufferPool.Return(buffer, true); }
    }

    private static double CalculateProgress(long current, long total) => (double)current / total;

    public async Task<DownloadJob[]> PrepareDownload(DownloadJob[] jobs, CancellationToken token) {
        if (jobs.Length == 0) return jobs;

        // Split jobs per requirements; we need an object id anyway for getting a URL
        var (failedJobs, successJobs) = SplitJobs(jobs);
        // If no job resolved to a file there is nothing to fetch, and SplitJobs has already failed
        // every job.
        if (successJobs.Length == 0) return failedJobs;

        try {
            // Several jobs can share one object id, so each URL is requested once and copied onto
            // every job in its group.
            var jobsByObjectId = successJobs.GroupBy(file => file.TreeFile!.Url)
                .ToImmutableDictionary(k => k.Key, k => k.ToArray());
            var objectIds = jobsByObjectId.Keys.ToArray();
            var fileIdsString = string.Join(", ", successJobs.Select(j => j.FileId));
            var objectIdsString = string.Join(", ", objectIds);
            _logger.LogInformation("Fetching urls for files: ({FormattedObjectIds}). Object ids: ({})",
                fileIdsString, objectIdsString);
            var urls = await _cloudStorageService.GetUrlsForFilesDownload(objectIds, token);
            foreach (var item in urls) {
                // An object id that is not among the keys makes the indexer throw, and the catch
                // then fails every resolved job.
                foreach (var func in jobsByObjectId[item.ObjectId]) {
                    func.DownloadUrl = item.Url;

                    _dataReplier.FetchDataReportProgress(0,
                        func.RequiredFileOffset + func.RequiredLength, func.CallbackInfo);
                }
            }

            // Resolved jobs come first, then the jobs failed during splitting.
            return [.. successJobs, .. failedJobs];
        } catch (Exception ex) {
            _exceptionHandler.HandleAsWarning(ex);
            // success jobs now listed as failed
            return [
                .. successJobs.Select(j => {
                    HandleJobFailure(j, ex);
                    return j;
                }),
                .. failedJobs
            ];
        }
    }

    /// <summary>
    /// Sets TreeFile on jobs whose FileId names a file in the tree. Jobs whose id is unknown, or
    /// names another kind of node, are failed at once, each with its own exception type.
    /// </summary>
    private (DownloadJob[] failedJobs, DownloadJob[] successJobs) SplitJobs(DownloadJob[] jobs) {
        var failedJobs = new List<DownloadJob>();
        var successJobs = new List<DownloadJob>();

        foreach (var job in jobs) {
            if (!_treeManager.FileTreeNodes.TryGetValue(job.FileId, out var node)) {
                HandleJobFailure(job, new MissingTreeNodeException());
                failedJobs.Add(job);
                continue;
            }

            if (node is not FileTreeFile file) {
                HandleJobFailure(job, new InvalidTreeNodeTypeException());
                failedJobs.Add(job);
                continue;
            }

            job.TreeFile = file;
            successJobs.Add(job);
        }

        return (failedJobs.ToArray(), successJobs.ToArray());
    }

    /// <summary>
    /// Uses the fixed not-up-to-date status, unlike Download, which derives the status from the
    /// exception.
    /// </summary>
    private void HandleJobFailure(DownloadJob job, Exception exception) {
        job.Failure = exception;
        _dataReplier.SendFailureResultForFetchData(
            CfOperationStatus.CF_OPERATION_STATUS_CLOUD_FILE_NOT_UP_TO_DATE,
            job.CallbackInfo,
            job.RequiredLength, job.RequiredFileOffset);
    }
}
