/*
 * Builds a DeleteJobV4 from a delete request and returns it, or returns the caught exception
 * through the same OneOf result. Logs use a hashed form of the path, while the job itself keeps
 * the full path.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using OneOf;

namespace EvriLix.JobsModule;

internal class FileDeletePrepareService : IFileDeletePrepareService
{
	private readonly ILogger<FileDeletePrepareService> _logger;
	private readonly IExceptionHandler<FileDeletePrepareService> _exceptionHandler;
	private readonly IPathHashConverter _pathHashConverter;

	public FileDeletePrepareService(
		ILogger<FileDeletePrepareService> logger,
		IExceptionHandler<FileDeletePrepareService> exceptionHandler,
		IPathHashConverter pathHashConverter
	)
	{
		_logger = logger;
		_exceptionHandler = exceptionHandler;
		_pathHashConverter = pathHashConverter;
	}

	public OneOf<DeleteJobV4, Exception> PrepareDeleteJob(DeleteNodeRequest request, CancellationToken ct)
	{
		// The hash is computed before the try block so that the catch message can use it; an
		// exception thrown while hashing reaches the caller instead.
		var hashedPath = _pathHashConverter.GetHashedPath(request.FullPath);
		try
		{
			_logger.LogInformation(
				"Preparing the delete job for `{Path}`. NodeId: {NodeId}. Sequence: `{Sequence}`",
				hashedPath,
				request.NodeId,
				request.NodeReference.Sequence
			);

			// The job is built with the caller's token and keeps the unhashed path, which
			// FileDeleteService hashes again for its own logs.
			return new DeleteJobV4(ct)
			{
				NodeId = request.NodeId,
				NodeReference = request.NodeReference,
				FileSystemPath = request.FullPath
			};
		}
		catch (Exception e)
		{
			_exceptionHandler.HandleAsError(e, $"Failed to prepare the delete job for `{hashedPath}`. NodeId: `{request.NodeId}`. Sequence: `{
				request.NodeReference.Sequence}`");
			// The exception converts implicitly to the second OneOf alternative, which
			// DeleteJobProcessor detects with IsT1.
			return e;
		}
	}
}
