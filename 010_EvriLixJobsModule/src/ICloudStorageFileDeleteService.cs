/*
 * Declares async deletion of a sequence of file ids, with optional cancellation.
 */
using EvriLix.Shared.Data;

#nullable enable

namespace EvriLix.JobsModule;

internal interface ICloudStorageFileDeleteService
{
	Task DeleteFiles(IEnumerable<Guid> fileIds, CancellationToken cancellationToken = default);
}
