/*
 * Hydrates a file's content from RalveRia in one of two modes. If the request carries OS
 * fetch-data callback data, the bytes are streamed straight back through CallbackResponder;
 * otherwise a preemptive download runs. ProcessRequest builds a DownloadJobV4 using the on-disk
 * file size, picks the mode, writes the Zone.Identifier only when no failure was recorded, and
 * finalizes the job. Each failure during preparation answers a pending callback with an error. The
 * job carries the state shared between steps: its Failure, cancellation token and progress
 * observable. For preemptive transfers, the downloaded data is hashed and checked against
 * RalveRia's content hash.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;

namespace EvriLix.JobsModule.Services.V4.JobPools.Download;

internal partial class DownloadService : IDownloadJobProcessor
{
    /// <summary>
    /// Chunk size passed to ChunkedWriteStream in the callback path.
    /// </summary>
    private const int BufferAlignment = 4096;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaOperations;
    private readonly IJobsWriterV4 _jobsWriter;
    private readonly ISyncRootManager _syncRootManager;
    private readonly ICallbacksSource _callbacksSource;
    private readonly IZoneIdentifierWriter _zoneIdentifierWriter;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<DownloadService> _exceptionHandler;
    private readonly ILogger<DownloadService> _logger;
    private readonly IDebugDelayService _debugDelayService;
    /// <summary>
    /// Keys are full paths compared case-insensitively, so paths that differ only in letter case
    /// count as the same file. Only the keys are read here.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _activePreemptiveDownloads = new(StringComparer.OrdinalIgnoreCase);

    public DownloadService(
        IRalveRiaJournalNodeOperations ralveRiaOperations,
        IJobsWriterV4 jobsWriter,
        ISyncRootManager syncRootManager,
        ICallbacksSource callbacksSource,
        IZoneIdentifierWriter zoneIdentifierWriter,
        IFileOperationWrapper fileOperationWrapper,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<DownloadService> exceptionHandler,
        ILogger<DownloadService> logger,
        IDebugDelayService debugDelayService)
    {
        _ralveRiaOperations = ralveRiaOperations;
        _jobsWriter = jobsWriter;
        _syncRootManager = syncRootManager;
        _callbacksSource = callbacksSource;
        _zoneIdentifierWriter = zoneIdentifierWriter;
        _fileOperationWrapper = fileOperationWrapper;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        _debugDelayService = debugDelayService;
    }

    /// <summary>
    /// Processes an on-demand download request by either downloading directly or responding to the OS callback.
    /// </summary>
    /// <param name="request">The download request containing node identity, file path, and optional callback data</param>
    /// <param name="ct">Cancellation token for cooperative cancellation</param>
    /// <returns>A completed download result indicating success or failure</returns>
    public async Task<DownloadResult> ProcessRequest(DownloadRequest request, CancellationToken ct)
    {
        // Only callback requests are refused here. A preemptive request for a path already in the
        // set goes on to preparation.
        if (request.CallbackData != null && _activePreemptiveDownloads.ContainsKey(request.FullPath))
        {
            _logger.LogDebug("Callback download skipped — preemptive download in progress for `{Path}`",
                _pathHashConverter.GetHashedPath(request.FullPath));
            // The callback is answered with a COMException carrying this HRESULT, and the same
            // exception becomes the result's Failure.
            const int hrFilePending = unchecked((int)0x80070187);
            var exception = new COMException("Preemptive download in progress", hrFilePending);
            RespondToCallbackWithError(request.CallbackData, exception);
            return new DownloadResult
            {
                FileSystemPath = request.FullPath,
                Failure = exception,
                Success = false,
            };
        }

        DownloadJobV4 job;
        try
        {
            // PrepareJob reads the file size from disk, and the catch clauses below sort the
            // exceptions that this can raise.
            job = PrepareJob(request, ct);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing file or directory is logged at information level rather than sent to the
            // exception handler, but a pending callback still receives the error.
            _logger.LogInformation("File was not found during download preparation");
            if (request.CallbackData != null)
            {
                RespondToCallbackWithError(request.CallbackData, ex);
            }

            return new DownloadResult
            {
                FileSystemPath = request.FullPath,
                Failure = ex,
                Success = false
            };
        }
        catch (IOException ex) when (request.CallbackData != null)
        {
            // This clause must follow the not-found clause, because FileNotFoundException and
            // DirectoryNotFoundException derive from IOException. The OS gets the pending HRESULT
            // with the original message. Without callback data, an IOException falls through to
            // the general clause.
            _logger.LogDebug("Callback download rejected — file locked for `{Path}`",
                _pathHashConverter.GetHashedPath(request.FullPath));
            const int hrFilePending = unchecked((int)0x80070187);
            RespondToCallbackWithError(request.CallbackData, new COMException(ex.Message, hrFilePending));
            return new DownloadResult
            {
                FileSystemPath = request.FullPath,
                Failure = ex,
                Success = false
            };
        }
        catch (Exception ex)
        {
            // Any other preparation error is reported as an error with the hashed path and node
            // identity.
            var hashedPath = _pathHashConverter.GetHashedPath(request.FullPath);
            _exceptionHandler.HandleAsError(ex,
                $"Failed to prepare download for `{hashedPath}`. NodeId: `{request.Identity.NodeId}`. Sequence: `{request.Identity.Sequence}`");

            if (request.CallbackData != null)
            {
                RespondToCallbackWithError(request.CallbackData, ex);
            }

            return new DownloadResult
            {
                FileSystemPath = request.FullPath,
                Failure = ex,
                Success = false
            };
        }

        // The mode is chosen from the job's CallbackData, which PrepareJob copied from the
        // request.
        if (job.CallbackData != null)
        {
            await DownloadViaCallback(job).ConfigureAwait(false);
        }
        else
        {
            await DownloadPreemptive(job).ConfigureAwait(false);
        }

        // Zone.Identifier is written only when no Failure was recorded. Its own errors are
        // swallowed, so they never change the result.
        if (job.Failure == null)
        {
            await TryWriteZoneIdentifier(job).ConfigureAwait(false);
        }

        // FinalizeJob sets IsSuccessful with the same Failure == null test used for Success below,
        // so the two always agree.
        FinalizeJob(job);

        return new DownloadResult
        {
            FileSystemPath = job.FileSystemPath,
            Failure = job.Failure,
            Success = job.Failure == null,
        };
    }

    /// <summary>Creates a <see cref="DownloadJobV4"/> from the request by stat-ing the on-disk file for its size.</summary>
    private DownloadJobV4 PrepareJob(DownloadRequest request, CancellationToken ct)
    {
        // The size is read once, when the job is built. In the callback path it is the starting
        // value of bytesRemaining.
        return new DownloadJobV4(ct)
        {
            Identity = request.Identity,
            FileSystemPath = request.FullPath,
            Size = _fileOperationWrapper.GetFileSize(request.FullPath),
            CallbackData = request.CallbackData,
        };
    }

    /// <summary>Writes the Zone.Identifier ADS to a successfully hydrated file. Failures are logged and swallowed so that a metadata write never fails an otherwise-complete download.</summary>
    private async Task TryWriteZoneIdentifier(DownloadJobV4 job)
    {
        try
        {
            await _zoneIdentifierWriter.WriteZoneIdentifier(job.FileSystemPath, job.CancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
            _exceptionHandler.HandleAsWarning(ex,
                $"Failed to write Zone.Identifier for `{hashedPath}` after successful hydration. NodeId: `{job.Identity.NodeId}`. Sequence: `{job.Identity.Sequence}`");
        }
    }

    /// <summary>
    /// Streams RalveRia content directly into the OS fetch callback. Every outcome ends with either
    /// a full-progress report or an error response to the callback.
    /// </summary>
    private async Task DownloadViaCallback(DownloadJobV4 job)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
        var callbackData = job.CallbackData!;

        var jobFileId = callbackData.FileId;
        // Listens for OS cancel-fetch notifications filtered by this callback's FileId. A match
        // calls job.Cancel, and the write delegate below then stops sending data.
        var cancelSubscription = _callbacksSource.CancelFetchDataSubject
            .Where(data => data.FileId == jobFileId)
            .Subscribe(async data =>
            {
                _logger.LogInformation("Download cancelled by requesting process for `{Path}`. NodeId: `{NodeId}`. Sequence: `{Sequence}`", hashedPath, job.Identity.NodeId, job.Identity.Sequence);
                await job.Cancel();
            });

        try
        {
            _logger.LogInformation("Starting callback download for `{Path}`. NodeId: `{NodeId}`. Sequence: `{Sequence}`", hashedPath, job.Identity.NodeId, job.Identity.Sequence);

            // bytesProcessed is both the offset handed to the fetch callback for the next chunk
            // and the running total reported as progress. For example, with Size 10000 and writes
            // of 4096, 4096 and 1808 bytes, the offsets are 0, 4096 and 8192. Progress is reported
            // after the first two writes (remaining 5904, then 1808) but not after the third,
            // because remaining reaches 0. The finally block reports completion instead.
            long bytesProcessed = 0;
            long bytesRemaining = job.Size;
            await using var actionStream = new ActionStream((buffer, offset, count) =>
            {
                // Once cancellation is requested, further writes are dropped rather than sent to
                // the OS. The cancellation itself is answered by the catch blocks.
                if (job.CancellationToken.IsCancellationRequested)
                {
                    return;
                }

                CallbackResponder.RespondToFetchCallback(callbackData,
                    new ReadOnlySpan<byte>(buffer, 0, count),
                    bytesProcessed);

                bytesProcessed += count;
                bytesRemaining -= count;

                if (bytesRemaining > 0)
                {
                    // Progress is reported against the callback's RequiredLength, not against
                    // job.Size.
                    CallbackResponder.FetchDataReportProgress(bytesProcessed, callbackData.Parameters.RequiredLength, callbackData);
                }
            });

            // The chunked stream wraps the action stream. await using disposes in reverse order of
            // declaration, so the chunked stream is disposed before the stream it writes into.
            await using var chunkedStream = new ChunkedWriteStream(actionStream, BufferAlignment);

            await _debugDelayService.DelayAsync(DebugDelayPoint.BeforeCallbackDownload, job.CancellationToken).ConfigureAwait(false);
            await ExecuteRalveRiaDownload(job, chunkedStream).ConfigureAwait(false);
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            // After the shared handler processes a RalveRia error it recognises, the OS callback
            // is still answered with that error.
            await RalveRiaErrorHandler.HandleAsync(ex, job, _logger, hashedPath, "download");
            RespondToCallbackWithError(callbackData, ex);
        }
        catch (Exception ex) when (ex.IsCancellationException(job.CancellationToken))
        {
            // Cancellation of this job's token is logged only at debug level and skips the
            // exception handler. It still becomes Failure and is reported to the OS.
            _logger.LogDebug("Callback download cancelled for `{Path}`. NodeId: {NodeId}. Sequence: `{Sequence}`", hashedPath, job.Identity.NodeId, job.Identity.Sequence);
            job.Failure = ex;
            RespondToCallbackWithError(callbackData, ex);
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex,
                $"Callback download failed for `{hashedPath}`. NodeId: {job.Identity.NodeId}. Sequence: `{job.Identity.Sequence}`");
            job.Failure = ex;
            RespondToCallbackWithError(callbackData, ex);
        }
        finally
        {
            // Disposing first stops late cancel notifications from calling job.Cancel after the
            // download has ended.
            cancelSubscription.Dispose();

            try
            {
                // Only a download without Failure reports full progress (RequiredLength out of
                // RequiredLength). Errors from this report are swallowed, so the finally block
                // cannot throw and replace the outcome.
                if (job.Failure == null)
                {
                    CallbackResponder.FetchDataReportProgress(callbackData.Parameters.RequiredLength, callbackData.Parameters.RequiredLength, callbackData);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Sends a preemptive fetch failure only while bytes remain. With bytesRemaining at zero or
    /// below, nothing is sent.
    /// </summary>
    private static void RespondPreemptiveFetchFailure(
        long connectionKey,
        long transferKey,
        long bytesProcessed,
        long bytesRemaining,
        Exception exception)
    {
        if (bytesRemaining <= 0)
        {
            return;
        }

        CallbackResponder.RespondToPreemptiveFetchFailure(connectionKey, transferKey, bytesProcessed, bytesRemaining, exception);
    }

    /// <summary>
    /// The progress observable is attached and the job registered with the jobs writer before the
    /// operation is awaited, so the job is visible with its progress while the transfer runs.
    /// </summary>
    private async Task ExecuteRalveRiaDownload(DownloadJobV4 job, Stream stream)
    {
        var operation = _ralveRiaOperations.DownloadContent(
            job.Identity,
            stream,
            job.CancellationToken);

        job.ProgressObservable = operation.Progress;
        _jobsWriter.AddJob(job);

        await operation.Operation().ConfigureAwait(false);
    }

    private void FinalizeJob(DownloadJobV4 job)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
        // Success is decided solely by whether any step recorded a Failure.
        job.IsSuccessful = job.Failure == null;

        if (job.Failure != null)
        {
            _logger.LogInformation("Download for `{Path}` finished with failure: {FailureType}. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
                hashedPath, job.Failure.GetType().Name, job.Identity.NodeId, job.Identity.Sequence);
        }
        else
        {
            _logger.LogInformation("Download for `{Path}` finished. Status: {Status}. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
                hashedPath, job.Status, job.Identity.NodeId, job.Identity.Sequence);
        }

        // IsDoneProcessing is set last, after IsSuccessful and the log line.
        job.IsDoneProcessing = true;
    }

    /// <summary>
    /// Validates a preemptive download by comparing the hash of downloaded content against
    /// the journal node's content hash and acknowledges the data with the result.
    /// If validation fails, sets job.Failure.
    /// </summary>
    private async Task ValidatePreemptiveDownload(
        DownloadJobV4 job,
        long connectionKey,
        long transferKey)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);

        // A null content hash leaves nothing to compare, so the data is acknowledged as valid for
        // its full size.
        var contentHash = await _ralveRiaOperations.GetContentHash(job.Identity).ConfigureAwait(false);

        if (contentHash == null)
        {
            _logger.LogDebug("No content hash available from ralveria, accepting preemptive validation for `{Path}`", hashedPath);
            CallbackResponder.PreemptiveAckData(connectionKey, transferKey, offset: 0, job.Size, valid: true);
            return;
        }

        // The data read back from the sync root is hashed with the algorithm named by the node's
        // hash type and compared byte by byte. The acknowledgement below carries the match result
        // either way.
        var downloadedHash = RetrieveAndHash(connectionKey, transferKey, job.Size, contentHash.HashType);
        var hashMatches = downloadedHash.AsSpan().SequenceEqual(contentHash.Value);

        if (hashMatches)
        {
            _logger.LogDebug("Preemptive validation succeeded for `{Path}`", hashedPath);
        }
        else
        {
            _logger.LogWarning(
                "Preemptive validation FAILED for `{Path}` — disk hash does not match ralveria hash. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
                hashedPath, job.Identity.NodeId, job.Identity.Sequence);
            // Failure is set only on a mismatch, so FinalizeJob and ProcessRequest treat this
            // download as failed.
            job.Failure = new ChecksumMismatchException($"Downloaded content hash does not match the node hash for sequence {job.Identity.Sequence}");
        }

        CallbackResponder.PreemptiveAckData(connectionKey, transferKey, offset: 0, job.Size, valid: hashMatches);
    }

    /// <summary>
    /// Retrieves file data from the sync root in chunks and computes a hash over the concatenated result.
    /// Uses a 4MB buffer.
    /// </summary>
    private static unsafe byte[] RetrieveAndHash(
        long connectionKey,
        long transferKey,
        long fileSize,
        HashType hashType)
    {
        // Reading at most 4 MB per call keeps memory use fixed whatever the file size.
        const int bufferSize = 4 * 1024 * 1024; // 4MB

        using var contentHasher = ContentHasher.Create(hashType);

        var buffer = new byte[bufferSize];

        // For example, with fileSize 10 MB the loop requests 4 MB at offset 0, 4 MB at offset 4 MB
        // and 2 MB at offset 8 MB. A zero-size file skips the loop and returns the hasher's result
        // with no data appended.
        for (var offset = 0L; offset < fileSize; offset += bufferSize)
        {
            // The cast to int stays in range because the value is at most bufferSize.
            var requestedLength = (int)Math.Min(fileSize - offset, bufferSize);

            // The array is pinned only during the native read, which gives the callee a stable
            // pointer.
            fixed (byte* pBuffer = buffer)
            {
                var retrievedBytes = CallbackResponder.PreemptiveRetrieveData(
                    connectionKey,
                    transferKey,
                    pBuffer,
                    offset,
                    requestedLength);

                // Only retrievedBytes are hashed, so a short read adds fewer bytes than requested
                // while the offset still advances by the full buffer size.
                contentHasher.AppendData(buffer, 0, retrievedBytes);
            }
        }

        return contentHasher.GetHashAndReset();
    }

    private static void RespondToCallbackWithError(
        CallbackData<FetchDataCallbackParameters> callbackData,
        Exception ex)
    {
        // Answers the whole requested range, from RequiredFileOffset for RequiredLength bytes,
        // with a null data pointer and the exception instead of delivering bytes.
        CallbackResponder.RespondToFetchCallback(
            callbackData,
            callbackData.Parameters.RequiredFileOffset,
            IntPtr.Zero,
            callbackData.Parameters.RequiredLength,
            ex);
    }
}
