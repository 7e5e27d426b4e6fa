/*
 * Handles requests that need no work by returning an empty job array for any request, ignoring
 * both arguments.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Data;

namespace EvriLix.JobsModule.Services.FileOperationRequestHandlers;

internal class NullOperationHandler : IFileOperationRequestHandler
{
    public Task<Job[]> CreateJobs(FileOperationRequest request, FileOperationRequest[] allRequests) => Task.FromResult(Array.Empty<Job>());
}
