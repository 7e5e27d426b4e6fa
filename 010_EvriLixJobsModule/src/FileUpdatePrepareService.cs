/*
 * Builds an UpdateJobV4 from an update request and an already open file handle, and decides
 * whether the file's content differs from what the node records. For a file that is not offline,
 * it reads the whole content through the handle, hashes it with the node's hash algorithm and
 * compares the result with the stored hash. Directories and offline files are not read and are
 * reported as unchanged with no hash. Failures are returned as the Exception case of the OneOf
 * result instead of being thrown, so callers branch on the result.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.JobsModule;

internal class FileUpdatePrepareService : IFileUpdatePrepareService
{
    private readonly ILogger<FileUpdatePrepareService> _logger;
    private readonly IExceptionHandler<FileUpdatePrepareService> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IJournalEntriesTracer _journalTracer;

    public FileUpdatePrepareService(
        ILogger<FileUpdatePrepareService> logger,
        IExceptionHandler<FileUpdatePrepareService> exceptionHandler,
        IPathHashConverter pathHashConverter,
        IRalveRiaJournalNodeOperations ralveRiaJournalNodeOperations,
        IJournalEntriesTracer journalTracer)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
        _ralveRiaJournalNodeOperations = ralveRiaJournalNodeOperations;
        _journalTracer = journalTracer;
    }

    public async Task<OneOf<UpdateJobV4, Exception>> PrepareUpdateJob(UpdateNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct)
    {
        // The path is hashed before the try so that every log line, including the error message in
        // the last catch, can use it.
        var hashedPath = _pathHashConverter.GetHashedPath(request.CurrentPath);

        try
        {
            _logger.LogInformation(
                "Preparing the update job for `{Path}`. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                hashedPath,
                request.Node.Reference.JournalId,
                request.Node.Reference.Sequence);

            // The entry counts as a file when bit 0x10 of the attributes recorded in the request
            // is clear; the handle is not consulted for this.
            var isFile = ((int)request.FileSystemEntry.Attributes & 0x10) == 0;

            // The Offline flag is read from the live handle, and an offline file's content is not
            // read, so hashing is skipped for it.
            var isDehydrated = (File.GetAttributes(fileHandle) & FileAttributes.Offline) != 0;
            var isContentChanged = false;
            byte[]? newHash = null;

            if (!isDehydrated && isFile)
            {
                var currentNodeContentHash = await _ralveRiaJournalNodeOperations.GetContentHash(request.Node);

                await using var fileStream = new ChangeAwareStream(fileHandle, _journalTracer, request.FileSystemEntry.FileId, request.Usn);
                // Rewinds to the start so the hash covers the whole content wherever the handle's
                // position was left.
                fileStream.Seek(0, SeekOrigin.Begin);

                // The stored hash's algorithm is used so the two values are comparable; with no
                // stored hash the algorithm falls back to SHA-1.
                using var hashingStream = new ContentHashingStream(currentNodeContentHash?.HashType ?? HashType.Sha1);
                await fileStream.CopyToAsync(hashingStream, ct).ConfigureAwait(false);
                newHash = hashingStream.GetHashAndReset();

                // A missing stored hash or hash type counts as changed; otherwise any byte
                // difference between the new and the stored hash does.
                isContentChanged = currentNodeContentHash?.HashType is null ||
                                   !newHash.AsSpan().SequenceEqual(currentNodeContentHash.Value);
            }

            return new UpdateJobV4(ct)
            {
                FileId = request.FileSystemEntry.FileId,
                Size = request.FileSystemEntry.Length,
                IsFile = isFile,
                IsContentChanged = isContentChanged,
                FileSystemPath = request.CurrentPath,
                NodeDestination = request.NodeDestination,
                Hash = newHash,
                Node = request.Node,
                IsMove = request.IsMove,
                IsRename = request.IsRename,
                TargetPath = request.CurrentPath,
                Usn = request.Usn,
                MountedRoot = request.Node.MountedRoot,
            };
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            _logger.LogInformation("File was not found during the update job creation.");

            // Returned, not thrown, so the caller gets a failed result; only the unexpected case
            // below goes to the exception handler.
            return ex;
        }
        catch (PlatformException ex) when (ex.IsCancellation)
        {
            _logger.LogInformation("Update job preparation cancelled: {Message}", ex.Message);

            return ex;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, $"Failed to prepare the update job for `{hashedPath}`. JournalId: `{request.Node.Reference.JournalId}`. Sequence: `{request.Node.Reference.Sequence}`");
            return ex;
        }
    }
}
