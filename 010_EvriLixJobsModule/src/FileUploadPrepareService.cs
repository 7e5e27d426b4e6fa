/*
 * Builds an UploadJobV4 for a new node from an add request and an open handle, without reading or
 * hashing any content. Errors are returned as the Exception case of the OneOf result: not-found
 * errors are only logged, and anything else goes through the exception handler.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.JobsModule;

internal class FileUploadPrepareService : IFileUploadPrepareService
{
    private readonly ILogger<FileUploadPrepareService> _logger;
    private readonly IExceptionHandler<FileUploadPrepareService> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;

    public FileUploadPrepareService(
        ILogger<FileUploadPrepareService> logger,
        IExceptionHandler<FileUploadPrepareService> exceptionHandler,
        IPathHashConverter pathHashConverter)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
    }

    public async Task<OneOf<UploadJobV4, Exception>> PrepareUploadJob(AddNodeRequest request, SafeFileHandle fileHandle, CancellationToken ct)
    {
        var hashedPath = _pathHashConverter.GetHashedPath(request.FullPath);

        try
        {
            _logger.LogDebug("Preparing the upload job for `{Path}`. FileId={FileId}", hashedPath, request.FileSystemEntry.FileId);

            // The entry is treated as a file when bit 0x10 of the request's attributes is clear,
            // which is the same test the update preparation uses.
            var isFile = ((int)request.FileSystemEntry.Attributes & 0x10) == 0;
            // For files the size is measured through the open handle, so it matches the content
            // that will be read; directories keep the size recorded with the request.
            var fileSize = isFile ? RandomAccess.GetLength(fileHandle) : request.FileSystemEntry.Length;

            // The job keeps the cancellation token it was created with, and no hash or content is
            // computed at this stage.
            return new UploadJobV4(ct)
            {
                NodeDestination = request.NodeDestination,
                FileSystemPath = request.FullPath,
                Size = fileSize,
                FileId = request.FileSystemEntry.FileId,
                IsFile = isFile,
                Usn = request.Usn,
            };
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing file or directory is logged at info level and is not passed to the
            // exception handler.
            _logger.LogInformation("File was not found during the upload job creation.");

            return ex;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, $"Failed to prepare the upload job for `{hashedPath}`. FileId: `{request.FileSystemEntry.FileId}`");
            return ex;
        }
    }
}
