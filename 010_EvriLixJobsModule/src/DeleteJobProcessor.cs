/*
 * Runs one delete-node request through three stages: prepare a delete job, perform the delete,
 * then finalize the job, and returns a result built from the job. If preparation yields an
 * exception, the method returns a failed result at once and neither the delete nor the finalize
 * stage runs. Errors from the delete stage come back as values on the job, because
 * FileDeleteService catches them and stores them there.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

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
		ILogger<DeleteJobProcessor> logger
	)
	{
		_fileDeletePrepareService = fileDeletePrepareService;
		_fileDeleteService = fileDeleteService;
		_finalizeJobService = finalizeJobService;
		_logger = logger;
	}

	public async Task<DeleteNodeResult> ProcessRequest(DeleteNodeRequest request, CancellationToken ct)
	{
		_logger.LogDebug("Preparing remote delete for `{Path}`", request.FullPath);

		var prepareResult = _fileDeletePrepareService.PrepareDeleteJob(request, ct);

		// IsT1 means PrepareDeleteJob returned its Exception alternative rather than a job.
		if (prepareResult.IsT1)
		{
			var error = prepareResult.AsT1;
			_logger.LogDebug("Delete preparation failed: {Error}", error.Message);
			return new DeleteNodeResult
			{
				Failure = error,
				FileSystemPath = request.FullPath,
				Success = false
			};
		}

		var deleteJob = prepareResult.AsT0;

		_logger.LogDebug("Deleting node for `{Path}`", request.FullPath);
		await _fileDeleteService.Delete(deleteJob);

		// Finalize runs whether or not the delete set a Failure.
		_finalizeJobService.FinalizeJob(deleteJob);

		_logger.LogDebug("Delete completed for `{Path}`, success={Success}", deleteJob.FileSystemPath, deleteJob.Failure == null);

		// Success needs both no Failure and no cancellation, so a cancelled job with a null
		// Failure still reports Success false.
		return new DeleteNodeResult
		{
			Failure = deleteJob.Failure,
			FileSystemPath = deleteJob.FileSystemPath,
			Success = deleteJob.Failure == null && !deleteJob.IsCancelled
		};
	}
}
