/*
 * Builds an update job for a node that changed on disk and decides whether a file's content
 * differs from what the journal recorded. The node is traced from the journal, its recorded
 * content hash is fetched, and the file is streamed through the open handle into a hasher of the
 * same hash type so the two byte arrays can be compared. Offline entries and directories skip
 * hashing entirely, leaving IsContentChanged false and Hash null. Failures are returned as the
 * Exception arm of the OneOf instead of being thrown.
 */
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using OneOf;
using System.Security.Cryptography;
using EvriLix.Shared.Data.Models.V4;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System.IO;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Utility;
using Windows.Win32.Foundation;
using EvriLix.Shared.Utility.Handles;
using EvriLix.Shared.Extensions.CloudFiles;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts.FileSystem;


namespace EvriLix.JobsModule.Services.V4.JobPools.Update;

internal class FileUpdatePrepareService : IFileUpdatePrepareService
{
    private readonly ILogger<FileUpdatePrepareService> _logger;
    private readonly IExceptionHandler<FileUpdatePrepareService> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IRalveRiaJournalNodeOperations _ralveRiaJournalNodeOperations;
    private readonly IJournalEntriesTracer _journalTracer;

    public FileUpdatePrepareService(ILogger<FileUpdatePrepareService> logger,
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

    public async Task<OneOf<UpdateJobV4, Exception>> PrepareUpdateJob(UpdateNodeRequest request,
                                                                      SafeFileHandle fileHandle, CancellationToken ct)
    {
        // The hashed form is what appears in logs, and it is computed outside the try so every
        // catch block can use it.
        string path = _pathHashConverter.GetHashedPath(request.CurrentPath);
        try
        {
            _logger.LogInformation("Preparing the update job for `{Path}`. JournalId: `{JournalId}`. Sequence: `{Sequence}`",
                path, request.Reference.JournalId, request.Reference.Sequence);

            // File-versus-directory comes from the attributes recorded in the request, while the
            // Offline flag below is read from the live handle.
            bool isFile = (request.FileSystemEntry.Attributes & System.IO.FileAttributes.Directory) == 0;
            FileAttributesEx attributes = (FileAttributesEx)File.GetAttributes(fileHandle);
            bool isOffline = (attributes & FileAttributesEx.Offline) != 0;
            // The traced node can be null, which later makes the recorded hash null and leaves
            // MountedRoot null.
            var traced = await _ralveRiaJournalNodeOperations
                .TraceNodeRaw(request.Reference.JournalId, request.NodeId, ct)
                .Operation().ConfigureAwait(false);
            var currentNode = traced.Node;
            var isContentChanged = false;
            byte[]? currentHash = null;

            // Both conditions must hold before hashing: an offline file or any directory keeps
            // IsContentChanged false.
            if (!isOffline && isFile)
            {
                var nodeForHash = currentNode;
                // With no traced node there is nothing to compare against, so recordedHash stays
                // null and the content is treated as changed.
                ContentHash? recordedHash = nodeForHash is not null
                    ? await _ralveRiaJournalNodeOperations.GetContentHash(nodeForHash)
                    : null;

                await using var streamHandle = new ChangeAwareStream(fileHandle, _journalTracer, request.FileSystemEntry.FileId, request.Usn);
                // Rewinding makes the hash cover the whole file no matter where the handle's
                // position was left.
                streamHandle.Seek(0, SeekOrigin.Begin);

                // Initialize streaming hash calculation
                using var hasher = new ContentHashingStream(recordedHash?.HashType ?? default);
                await streamHandle.CopyToAsync(hasher, ct).ConfigureAwait(false);
                currentHash = hasher.GetHashAndReset();
                // Example: no recorded hash gives true; a recorded hash with identical bytes gives
                // false; any differing byte gives true.
                isContentChanged = recordedHash is null || !currentHash.SequenceEqual(recordedHash.Value);
            }

            // The job is converted implicitly into the OneOf's first arm and carries ct for its
            // later work.
            OneOf<UpdateJobV4, Exception> response = new UpdateJobV4(ct)
            {
                FileId = request.FileSystemEntry.FileId,
                Size = request.FileSystemEntry.Length,
                IsFile = isFile,
                IsContentChanged = isContentChanged,
                FileSystemPath = request.CurrentPath,
                NodeDestination = request.NodeDestination,
                Hash = currentHash,
                Reference = request.Reference,
                NodeId = request.NodeId,
                IsMove = request.IsMove,
                IsRename = request.IsRename,
                TargetPath = request.CurrentPath,
                Usn = request.Usn,
                MountedRoot = currentNode?.MountedRoot,
            };
            return response;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing file or folder is an expected outcome, so it is only logged at information
            // level and returned.
            _logger.LogInformation("File was not found during the update job creation.");
            return ex;
        }
        catch (EvriLix.Shared.Data.PlatformException pe) when (pe.IsCancellation)
        {
            // A cancellation is returned without going through the exception handler, so it is not
            // reported as an error.
            _logger.LogInformation("Update job preparation cancelled: {Message}", pe.Message);
            return pe;
        }
        catch (Exception ex)
        {
            // Only failures that are not filtered out above are reported as errors, and they are
            // still returned, not rethrown.
            _exceptionHandler.HandleAsError(ex, $"Failed to prepare the update job for `{path}`. JournalId: `{request.Reference.JournalId}`. Sequence: `{request.Reference.Sequence}`");
            return ex;
        }
    }
}
