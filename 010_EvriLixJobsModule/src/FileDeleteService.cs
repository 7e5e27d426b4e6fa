/*
 * Soft-deletes a node through the RalveRia delete operations and registers the job with the jobs
 * writer before awaiting the operation, so the job is tracked while it runs. Failures are not
 * rethrown. Exceptions that RalveRiaErrorHandler accepts go to that handler, and any other
 * exception is stored as the job's Failure. Callers read the outcome from the job afterwards.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class FileDeleteService : IFileDeleteService
{
	private readonly IRalveRiaDeleteOperations _ralveRiaDeleteOperations;
	private readonly IPathHashConverter _pathHashConverter;
	private readonly IJobsWriterV4 _jobsWriter;
	private readonly ILogger<FileDeleteService> _logger;
	private readonly IDebugDelayService _debugDelayService;

	public FileDeleteService(
		IRalveRiaDeleteOperations ralveRiaDeleteOperations,
		IPathHashConverter pathHashConverter,
		IJobsWriterV4 jobsWriter,
		ILogger<FileDeleteService> logger,
		IDebugDelayService debugDelayService
	)
	{
		_ralveRiaDeleteOperations = ralveRiaDeleteOperations;
		_pathHashConverter = pathHashConverter;
		_jobsWriter = jobsWriter;
		_logger = logger;
		_debugDelayService = debugDelayService;
	}

	public async Task Delete(DeleteJobV4 deleteJob)
	{
		// The hashed path, not the raw one, appears in every log message and in the handler call.
		var hashedPath = _pathHashConverter.GetHashedPath(deleteJob.FileSystemPath);

		try
		{
			_logger.LogInformation(
				"Starting the delete job for `{Path}`. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
				hashedPath,
				deleteJob.NodeId,
				deleteJob.NodeReference.Sequence
			);

			// Simulate some lag in native operation
			await _debugDelayService.DelayAsync(DebugDelayPoint.DeleteRalveRiaDeleteOperation, deleteJob.CancellationToken)
				.ConfigureAwait(false);

			// Sync SDK deletes node from cloud in an operation and in delete domain job we track an operation with
			// progress handle is an operation that is returned from RalveRia method.
			var ralveRiaOperation = _ralveRiaDeleteOperations.DeleteNode(
				deleteJob.NodeReference,
				DeletionType.Soft,
				deleteJob.CancellationToken
			);
			// Progress is attached before the job is added, so the job the writer receives already
			// carries its progress source.
			deleteJob.ProgressObservable = ralveRiaOperation.Progress;
			_jobsWriter.AddJob(deleteJob);

			// Awaiting the returned operation is where the delete completes or throws; its
			// exceptions land in the catch blocks below.
			await ralveRiaOperation.Operation();
		}
		catch (RalveRiaException ex) when (RalveRiaErrorHandler.CanHandle(ex))
		{
			// The when filter sends only exceptions that CanHandle accepts here; all others fall
			// through to the general catch.
			await RalveRiaErrorHandler.HandleAsync(ex, deleteJob, _logger, hashedPath, "delete");
		}
		catch (Exception ex)
		{
			// Recording the exception instead of rethrowing lets DeleteJobProcessor finalize the
			// job and build its result from Failure.
			deleteJob.Failure = ex;
			_logger.LogWarning(
				"Failed to delete `{Path}`: {FailureType}. NodeId: `{NodeId}`. Sequence: `{Sequence}`",
				hashedPath,
				ex.GetType().Name,
				deleteJob.NodeId,
				deleteJob.NodeReference.Sequence
			);
		}
	}
}
