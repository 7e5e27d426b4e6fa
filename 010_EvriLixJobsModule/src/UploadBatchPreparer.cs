/*
 * Prepares a batch of upload jobs. File jobs are keyed by Id, cancelled ones are failed with
 * OperationCanceledException, and the remaining jobs are passed together to the uploader's
 * PrepareUploads under one linked token. Any exception is reported as an error and not rethrown,
 * so the caller sees no failure.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.JobsModule;

internal class UploadBatchPreparer : IUploadBatchPreparer
{
	private readonly IExceptionHandler<UploadBatchPreparer> _exceptionHandler;
	private readonly IFileUploader _fileUploader;

	public UploadBatchPreparer(IFileUploader fileUploader, IExceptionHandler<UploadBatchPreparer> exceptionHandler)
	{
		_fileUploader = fileUploader;
		_exceptionHandler = exceptionHandler;
	}

	public async Task ProcessBatchOfUploadJobs(UploadJob[] uploadJobs)
	{
		try
		{
			// Non-file jobs are dropped. A duplicate Id makes ToDictionary throw, and the catch
			// below then skips preparation for the whole batch.
			var jobsToProcess = uploadJobs.Where(j => j.IsFile).ToDictionary(j => j.Id);

			HandleCancelledJobs(jobsToProcess);

			// Getting URLs for upload.
			await GetUrlsForUpload(jobsToProcess);
		}
		catch (Exception e)
		{
			_exceptionHandler.HandleAsError(e, "Failed to process initial batch of upload jobs");
		}
	}

	private static void HandleCancelledJobs(Dictionary<Guid, UploadJob> jobsToProcess)
	{
		// The array snapshot lets jobs be removed from the dictionary without modifying it during
		// enumeration.
		var jobsToRemove = jobsToProcess.Values.Where(j => j.CancellationToken.IsCancellationRequested).ToArray();
		if (jobsToRemove.Length == 0)
		{
			return;
		}
		foreach (var job in jobsToRemove)
		{
			job.Failure = new OperationCanceledException();
			jobsToProcess.Remove(job.Id);
		}
	}

	private async Task GetUrlsForUpload(Dictionary<Guid, UploadJob> jobsToProcess)
	{
		var jobsWithoutChunks = jobsToProcess.Values.ToArray();
		if (jobsWithoutChunks.Length == 0)
		{
			return;
		}
		// The linked token cancels when any single job's token does, so one cancelled job cancels
		// PrepareUploads for the entire batch.
		using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(jobsWithoutChunks.Select(j => j.CancellationToken).ToArray());
		await _fileUploader.PrepareUploads(jobsWithoutChunks, cancellationTokenSource.Token);
		foreach (var job in jobsWithoutChunks)
		{
			jobsToProcess.Remove(job.Id);
		}
	}
}
