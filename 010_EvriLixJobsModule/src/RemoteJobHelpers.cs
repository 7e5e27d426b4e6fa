/*
 * Opens a sync-root file for reading, retrying briefly on sharing violations, and packages it as
 * FileContent: a change-aware stream tied to a file id and USN, plus a thumbnail. The caller opens
 * the handle first and then passes it to CreateFileContent. Thumbnail retrieval retries one
 * pending COM result on a fixed delay schedule. Any other failure is logged and turned into a null
 * thumbnail, so a thumbnail problem never makes content creation fail.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using System.Runtime.InteropServices;

namespace EvriLix.JobsModule;

/// <summary>
/// Shared helpers for remote-sync job handlers (creation and modification).
/// Eliminates duplicated retry/open/content logic.
/// </summary>
internal static class RemoteJobHelpers {
    /// <summary>
    /// This caps total open attempts, not retries. On the fifth sharing violation the filter is
    /// false and the exception propagates.
    /// </summary>
    private const int MaxHandleRetries = 5;
    private const int HandleRetryBaseDelayMs = 200;
    private const int ThumbnailPendingHResult = unchecked((int)0x8000000A);
    /// <summary>
    /// Two delays allow at most three thumbnail attempts.
    /// </summary>
    private static readonly int[] ThumbnailRetryDelaysMs = [200, 500];

    /// <summary>
    /// Opens a file handle with retry on ERROR_SHARING_VIOLATION (0x20).
    /// Windows can briefly hold share violations after our own writes while the
    /// shell indexer / preview handlers release the file.
    /// </summary>
    internal static async Task<SafeFileHandle> OpenHandleWithRetry(
        ISyncRootPathProvider pathProvider,
        FileId fileId,
        ILogger logger,
        CancellationToken ct) {
        int attempt = 1;
        while (true) {
            try {
                return (SafeFileHandle)pathProvider.OpenHandle(
                    fileId, DesiredAccess.GenericRead,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    true, false, true, false);
            }
            catch (IOException ex) when (
                NativeExceptions.IsWin32Error(ex.HResult, Windows.Win32.Foundation.WIN32_ERROR.ERROR_SHARING_VIOLATION) &&
                attempt < MaxHandleRetries) {
                logger.LogDebug("Sharing violation opening {FileId}, retry {Attempt}/{Max}",
                    fileId, attempt, MaxHandleRetries);
                // Backoff is linear: the waits are 200, 400, 600 and 800 ms, 2 s in all before the
                // last attempt. Cancelling ct makes Task.Delay throw out of the loop.
                await Task.Delay(HandleRetryBaseDelayMs * attempt, ct).ConfigureAwait(false);
                attempt++;
            }
        }
    }

    /// <summary>
    /// Creates a <see cref="FileContent"/> with a change-aware stream and a thumbnail task.
    /// </summary>
    internal static async Task<FileContent> CreateFileContent(
        SafeFileHandle handle,
        IJournalEntriesTracer journalTracer,
        FileId fileId,
        Usn usn,
        IThumbnailGenerator thumbnailGenerator,
        string filePath,
        IPathHashConverter pathHashConverter,
        ILogger logger) {
        // The thumbnail is awaited before the stream is built, so this call can take up to 700 ms
        // of retry delays. The Task handed out below is already completed.
        var thumbnail = await RetrieveThumbnailSafe(thumbnailGenerator, filePath, pathHashConverter, logger)
            .ConfigureAwait(false);

        var content = new ChangeAwareStream(handle, journalTracer, fileId, usn);
        // Rewinds the stream so readers get the file from its first byte.
        content.Seek(0, SeekOrigin.Begin);
        return new() {
            Content = content,
            Thumbnail = Task.FromResult(thumbnail),
        };
    }

    internal static async Task<byte[]?> RetrieveThumbnailSafe(
        IThumbnailGenerator thumbnailGenerator,
        string filePath,
        IPathHashConverter pathHashConverter,
        ILogger logger) {
        int attempt = 0;
        while (true) {
            try {
                return await thumbnailGenerator.RetrieveThumbnail(filePath).ConfigureAwait(false);
            } catch (COMException ex) when (ex.HResult == ThumbnailPendingHResult && attempt < ThumbnailRetryDelaysMs.Length) {
                await Task.Delay(ThumbnailRetryDelaysMs[attempt]).ConfigureAwait(false);
            } catch (Exception ex) {
                var hashedPath = pathHashConverter.GetHashedPath(filePath);
                var logLevel = ex is COMException && ex.HResult == ThumbnailPendingHResult
                    ? LogLevel.Debug
                    : LogLevel.Warning;
                logger.Log(logLevel, ex, "Failed to retrieve the thumbnail for `{Path}`. The file won't have a thumbnail.", hashedPath);
                return null;
            }
            attempt++;
        }
    }
}
