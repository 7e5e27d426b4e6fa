/*
 * Declares async deletion of an array of file ids with optional cancellation.
 */
#nullable enable

namespace EvriLix.JobsModule;

internal interface IFileDeleter
{
	Task DeleteFiles(Guid[] fileIds, CancellationToken cancellationToken = default);
}
