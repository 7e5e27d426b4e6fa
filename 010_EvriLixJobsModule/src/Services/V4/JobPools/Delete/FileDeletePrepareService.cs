/*
 * Builds a DeleteJobV4 from a delete request by copying the node id, node reference and full path,
 * and binds the job to the caller's cancellation token. The result is a OneOf: the job on success,
 * or the caught exception after it has gone to the exception handler. Callers therefore branch on
 * the result instead of catching.
 */
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.V4.JobPools.Delete;

internal class FileDeletePrepareService : IFileDeletePrepareService
{
    private readonly ILogger<FileDeletePrepareService> _logger;
    private readonly IExceptionHandler<FileDeletePrepareService> _exceptionHandler;
    private readonly IPathHashConverter _pathHashConverter;

    public FileDeletePrepareService(
        ILogger<FileDeletePrepareService> logger,
        IExceptionHandler<FileDeletePrepareService> exceptionHandler,
        IPathHashConverter pathHashConverter)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _pathHashConverter = pathHashConverter;
    }

    public OneOf<DeleteJobV4, Exception> PrepareDeleteJob(DeleteNodeRequest request, CancellationToken ct)
    {
        // The path is hashed before the try block and used in both messages, so the raw path never
        // appears in them. An exception thrown by this call escapes the method instead of becoming
        // the Exception branch.
        var hashedPath = _pathHashConverter.GetHashedPath(request.FullPath);

        try
        {
            _logger.LogInformation(
                "Preparing the delete job for `{Path}`. NodeId: {NodeId}. Sequence: `{Sequence}`",
                hashedPath, request.NodeId, request.NodeReference.Sequence);
            var deleteJob = new DeleteJobV4(ct)
            {
                NodeId = request.NodeId,
                NodeReference = request.NodeReference,
                FileSystemPath = request.FullPath
            };
            return deleteJob;
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex,
                $"Failed to prepare the delete job for `{hashedPath}`. NodeId: `{request.NodeId}`. Sequence: `{request.NodeReference.Sequence}`");
            // Returning the exception uses OneOf's implicit conversion to pick the Exception
            // branch (T1), which DeleteJobProcessor tests with IsT1.
            return ex;
        }
    }
}
