/*
 * Runs a remote delete request in three steps. First, the prepare service turns the request into a
 * DeleteJobV4 or an exception. Next, the delete service performs the remote deletion and records
 * errors on that same job. Last, the finalize service completes the job. The job is the state
 * shared between the steps, so the result is read from it only after deletion and finalization
 * have both run. A preparation failure returns at once and never reaches the delete or finalize
 * services.
 */
using EvriLix.JobsModule.Contracts.V4;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared;

namespace EvriLix.JobsModule.Services.V4.JobPools.Delete;

internal class DeleteJobProcessor : IDeleteJobProcessor
{
    private readonly IFileDeletePrepareService _fileDeletePrepareService;
    private readonly IFileDeleteService _fileDeleteService;
    private readonly IFinalizeJobService<DeleteJobV4> _finalizeJobService;
    private readonly ILogger<DeleteJobProcessor> _logger;

    public DeleteJobProcessor(
        IFileDeletePrepareService fileDeletePrepareService,
        IFileDeleteService fileDeleteService,
        IFinalizeJobService<DeleteJobV4> finalizeJobService,
        ILogger<DeleteJobProcessor> logger)
    {
        _fileDeletePrepareService = fileDeletePrepareService;
        _fileDeleteService = fileDeleteService;
        _finalizeJobService = finalizeJobService;
        _logger = logger;
    }

    /// <summary>
    /// Processes a remote node deletion request by preparing the job, issuing the delete, and finalizing the result.
    /// </summary>
    /// <param name="request">The delete request containing the remote node ID and local file system path</param>
    /// <param name="ct">Cancellation token for cooperative cancellation</param>
    /// <returns>A completed delete result indicating success or failure</returns>
    public async Task<DeleteNodeResult> ProcessRequest(DeleteNodeRequest request, CancellationToken ct)
    {
        _logger.LogDebug("Preparing remote delete for `{Path}`", request.FullPath);

        var preparationResult = _fileDeletePrepareService.PrepareDeleteJob(request, ct);

        // IsT1 is the Exception branch of the OneOf from PrepareDeleteJob. No job exists in that
        // case, so the result is built from the request path.
        if (preparationResult.IsT1)
        {
            var failure = preparationResult.AsT1;
            _logger.LogDebug("Delete preparation failed: {Error}", failure.Message);
            return new DeleteNodeResult
            {
                Failure = failure,
                FileSystemPath = request.FullPath,
                Success = false,
            };
        }

        var deleteJob = preparationResult.AsT0;
        _logger.LogDebug("Deleting node for `{Path}`", request.FullPath);

        // Delete records errors on the job rather than throwing them from the remote call. That is
        // why the outcome is read from deleteJob afterwards.
        await _fileDeleteService.Delete(deleteJob);
        // Finalization runs after every attempted delete, including failed ones.
        _finalizeJobService.FinalizeJob(deleteJob);

        _logger.LogDebug("Delete completed for `{Path}`, success={Success}", deleteJob.FileSystemPath, deleteJob.Failure == null);

        // Success needs both no Failure and no cancellation. A job cancelled without a recorded
        // Failure returns false here, even though the log line above reports success from Failure
        // alone.
        return new DeleteNodeResult
        {
            Failure = deleteJob.Failure,
            FileSystemPath = deleteJob.FileSystemPath,
            Success = deleteJob.Failure is null && !deleteJob.IsCancelled,
        };
    }
}
