/*
 * Contract for asynchronously deleting files given an array of ids, with cancellation.
 */
namespace EvriLix.JobsModule.Contracts;

internal interface IFileDeleter
{
    Task DeleteFiles(Guid[] fileIds, CancellationToken cancellationToken = default);
}
