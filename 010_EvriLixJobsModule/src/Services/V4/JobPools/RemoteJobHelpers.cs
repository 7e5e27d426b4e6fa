using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using EvriLix.Shared;
using EvriLix.Shared.Utility;
using EvriLix.Shared.Utility.Handles;
using Windows.Win32.Foundation;

namespace EvriLix.JobsModule.Services.V4.JobPools;

/// <summary>
/// Shared helpers used by the remote-job-preparation paths. Includes
/// the sharing-violation retry loop for opening file handles
/// and the file-content factory.
/// </summary>
internal static class RemoteJobHelpers
{
    /// <summary>
    /// Retry policy for <see cref="OpenHandleWithRetry"/>. The retry covers
    /// Win32 sharing violations. The per-attempt delay grows
    /// linearly (200ms, 400ms, 600ms, 800ms).
    /// </summary>
    private const int MaxHandleRetries = 5;

    private const int HandleRetryBaseDelayMs = 200;

    /// <summary>
    /// Open a FileId-resolved <see cref="SafeWin32FileHandle"/> with bounded
    /// linear backoff on Win32 sharing violations. Returns the handle on
    /// success; the exception of the last attempt propagates to the caller.
    /// </summary>
    internal static async Task<SafeWin32FileHandle> OpenHandleWithRetry(
        ISyncRootPathProvider pathProvider,
        FileId fileId,
        ILogger logger,
        CancellationToken ct)
    {
        // The drive handle is needed only while the handle is being opened by FileId, and it is
        // disposed when the method returns.
        using var driveHandle = pathProvider.GetSyncRootDriveHandle();

        for (var attempt = 1; attempt <= MaxHandleRetries; attempt++)
        {
            try
            {
                return new SafeWin32FileHandle(
                    driveHandle,
                    (long)fileId,
                    DesiredAccess.Generic_Read,
                    FileShare.ReadWrite | FileShare.Delete,
                    readThroughCache: true,
                    writeThroughCache: false,
                    useBackupSemantic: true,
                    overlapped: false);
            }
            catch (System.IO.IOException ex)
                when (ex.HResult.IsWin32Error(WIN32_ERROR.ERROR_SHARING_VIOLATION) &&
                      attempt < MaxHandleRetries)
            {
                logger.LogDebug(
                    "Sharing violation opening {FileId}, retry {Attempt}/{Max}",
                    fileId,
                    attempt,
                    MaxHandleRetries);
                // Cancelling ct during the delay throws OperationCanceledException instead of
                // retrying.
                await Task.Delay(HandleRetryBaseDelayMs * attempt, ct).ConfigureAwait(false);
            }
        }

        // Unreachable — final iteration returns or throws.
        throw new InvalidOperationException("Cannot open file handle after retries.");
    }

    /// <summary>
    /// Wrap the open handle in a <see cref="ChangeAwareStream"/> and pair it
    /// with the thumbnail.
    /// </summary>
    internal static async Task<FileContent> CreateFileContent(
        Microsoft.Win32.SafeHandles.SafeFileHandle handle,
        IJournalEntriesTracer journalTracer,
        FileId fileId,
        Usn usn,
        IThumbnailGenerator thumbnailGenerator,
        string filePath,
        IPathHashConverter pathHashConverter,
        ILogger logger)
    {
        // The thumbnail is fetched before the stream is created, so a slow thumbnail does not hold
        // an open stream. Errors during retrieval come back as null instead of being thrown.
        var thumbnail = await RetrieveThumbnailSafe(
                thumbnailGenerator,
                filePath,
                pathHashConverter,
                logger)
            .ConfigureAwait(false);

        var stream = new ChangeAwareStream(handle, journalTracer, fileId, usn);
        // The stream is reset to the start so upload reads the whole file no matter where the
        // handle was positioned.
        stream.Seek(0, SeekOrigin.Begin);
        return new FileContent
        {
            Content = stream,
            Thumbnail = Task.FromResult(thumbnail),
        };
    }

    /// <summary>
    /// The thumbnail is tried at most three times: after the first and second pending errors the
    /// code waits 200 ms and then 500 ms.
    /// </summary>
    private static readonly int[] ThumbnailRetryDelaysMs = [200, 500];

    private const int ThumbnailPendingHResult = unchecked((int)0x8000000A);

    internal static async Task<byte[]?> RetrieveThumbnailSafe(
        IThumbnailGenerator thumbnailGenerator,
        string filePath,
        IPathHashConverter pathHashConverter,
        ILogger logger)
    {
        // The loop ends only through a return. The retry filter stops matching once attempt
        // reaches the array length, and the general catch returns null.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return await thumbnailGenerator
                    .RetrieveThumbnail(filePath)
                    .ConfigureAwait(false);
            }
            catch (COMException comEx) when (comEx.HResult == ThumbnailPendingHResult && attempt < ThumbnailRetryDelaysMs.Length)
            {
                await Task.Delay(ThumbnailRetryDelaysMs[attempt]).ConfigureAwait(false);
                continue;
            }
            catch (Exception ex)
            {
                // Thumbnails are cosmetic; a still-pending thumbnail is logged at DEBUG.
                var hashedPath = pathHashConverter.GetHashedPath(filePath);
                // After the retries run out, a thumbnail that is still pending is expected, so it
                // is logged at Debug; any other error is logged as a warning.
                var logLevel = ex is COMException thumbEx &&
                    thumbEx.HResult == ThumbnailPendingHResult
                    ? LogLevel.Debug
                    : LogLevel.Warning;
                logger.Log(
                    logLevel,
                    ex,
                    "Failed to retrieve the thumbnail for `{Path}`. The file won't have a thumbnail.",
                    hashedPath);
                return null;
            }
        }
    }
}
