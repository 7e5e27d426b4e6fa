/*
 * Used whenever a request should produce no work. It always returns an empty job array and ignores
 * its arguments.
 */
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule;

internal class NullOperationHandler : IFileOperationRequestHandler
{
    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests)
    {
        return Task.FromResult(System.Array.Empty<Job>());
    }
}
