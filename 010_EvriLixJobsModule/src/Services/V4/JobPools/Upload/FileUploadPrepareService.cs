/*
 * Builds an upload job for a newly added file system entry from the request and its open handle,
 * doing no server work itself. A file's size is measured from the handle, while a directory keeps
 * the length stored in the request. A missing file or folder is logged at information level; any
 * other exception is reported through the exception handler. In both cases the exception is
 * returned as the second arm of the OneOf rather than thrown.
 */
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;
using OneOf;
using Microsoft.Extensions.Logging;
using Microsoft.Win32.SafeHandles;

namespace EvriLix.JobsModule.Services.V4.JobPools.Upload;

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
        // Hashed before logging and kept outside the try so the error message in the final catch
        // can include it.
        string path = _pathHashConverter.GetHashedPath(request.FullPath);

        try
        {
            _logger.LogInformation("Preparing the upload job for `{Path}`. FileId={FileId}", path, request.FileSystemEntry.FileId);

            // A zero Directory bit marks a file; only files have their length measured from the
            // handle.
            bool isFile = (request.FileSystemEntry.Attributes & System.IO.FileAttributes.Directory) == 0;
            // For files the length is measured through the open handle, so it matches the content
            // that will be read; directories keep the length recorded with the request.
            long length = isFile ? RandomAccess.GetLength(fileHandle) : request.FileSystemEntry.Length;

            // The job keeps ct as its own cancellation token, which the upload step later checks.
            return new UploadJobV4(ct)
            {
                NodeDestination = request.NodeDestination,
                FileSystemPath = request.FullPath,
                Size = length,
                FileId = request.FileSystemEntry.FileId,
                IsFile = isFile,
                Usn = request.Usn
            };
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Treated as an expected race with deletion, so it is logged at information level and
            // not raised as an error.
            _logger.LogInformation("File was not found during the upload job creation.");
            return ex;
        }
        catch (Exception ex)
        {
            // The exception is reported and then returned so the caller can build a failed result.
            _exceptionHandler.HandleAsError(ex, $"Failed to prepare the upload job for `{path}`. FileId: `{request.FileSystemEntry.FileId}`");
            return ex;
        }
    }
}
