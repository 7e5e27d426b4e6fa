/*
 * Contract for asynchronously deleting a set of files by id, with cancellation.
 */
namespace EvriLix.JobsModule.Contracts;

internal interface ICloudStorageFileDeleteService
{
    Task DeleteFiles(IEnumerable<Guid> fileIds, CancellationToken cancellationToken = default);
}
