using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.V4.JobPools.Download;

/// <summary>
/// The download that no system callback asked for: the placeholder is filled ahead of any read,
/// through a transfer key of its own, and the data is validated against the node's hash.
/// </summary>
internal partial class DownloadService
{
    private async Task DownloadPreemptive(DownloadJobV4 job)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(job.FileSystemPath);
        // While this runs, a system fetch for the same file is turned away (ProcessRequest).
        if (!_activePreemptiveDownloads.TryAdd(job.FileSystemPath, 0))
        {
            const int hrFilePending = unchecked((int)0x80070187);
            job.Failure = new COMException("Preemptive download in progress", hrFilePending);
            return;
        }

        var connectionKey = _syncRootManager.ConnectionKey;
        long transferKey = 0;
        long bytesProcessed = 0;
        long bytesRemaining = job.Size;
        SafeFileHandle? handle = null;
        try
        {
            handle = File.OpenHandle(job.FileSystemPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            Marshal.ThrowExceptionForHR(CfGetTransferKey(handle, out transferKey));

            _logger.LogInformation("Starting preemptive download for `{Path}`. NodeId: `{NodeId}`. Sequence: `{Sequence}`", hashedPath, job.Identity.NodeId, job.Identity.Sequence);

            await using (var actionStream = new ActionStream((buffer, offset, count) =>
                         {
                             job.CancellationToken.ThrowIfCancellationRequested();
                             CallbackResponder.RespondToPreemptiveFetch(connectionKey, transferKey,
                                 new ReadOnlySpan<byte>(buffer, offset, count), bytesProcessed);
                             bytesProcessed += count;
                             bytesRemaining -= count;
                             CallbackResponder.PreemptiveFetchDataReportProgress(bytesProcessed, job.Size, connectionKey, transferKey);
                         }))
            await using (var chunkedStream = new ChunkedWriteStream(actionStream, BufferAlignment))
            {
                await ExecuteRalveRiaDownload(job, chunkedStream).ConfigureAwait(false);
            }

            await ValidatePreemptiveDownload(job, connectionKey, transferKey).ConfigureAwait(false);
        }
        catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
        {
            await RalveRiaErrorHandler.HandleAsync(ex, job, _logger, hashedPath, "download");
            if (transferKey != 0)
            {
                RespondPreemptiveFetchFailure(connectionKey, transferKey, bytesProcessed, bytesRemaining, ex);
            }
        }
        catch (Exception ex) when (ex.IsCancellationException(job.CancellationToken))
        {
            _logger.LogDebug("Preemptive download cancelled for `{Path}`. NodeId: {NodeId}. Sequence: `{Sequence}`", hashedPath, job.Identity.NodeId, job.Identity.Sequence);
            job.Failure = ex;
            if (transferKey != 0)
            {
                RespondPreemptiveFetchFailure(connectionKey, transferKey, bytesProcessed, bytesRemaining, ex);
            }
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex,
                $"Preemptive download failed for `{hashedPath}`. NodeId: {job.Identity.NodeId}. Sequence: `{job.Identity.Sequence}`");
            job.Failure = ex;
            if (transferKey != 0)
            {
                RespondPreemptiveFetchFailure(connectionKey, transferKey, bytesProcessed, bytesRemaining, ex);
            }
        }
        finally
        {
            if (handle is not null)
            {
                if (transferKey != 0)
                {
                    CfReleaseTransferKey(handle, ref transferKey);
                }
                handle.Dispose();
            }
            _activePreemptiveDownloads.TryRemove(job.FileSystemPath, out _);
        }
    }

    [DllImport("cldapi.dll")]
    private static extern int CfGetTransferKey(SafeFileHandle fileHandle, out long transferKey);

    [DllImport("cldapi.dll")]
    private static extern void CfReleaseTransferKey(SafeFileHandle fileHandle, ref long transferKey);
}
